#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace chats {

  #region Enums
  /// <summary>
  ///  Enum with the content properties of a chat room.
  ///  * *
  /// </summary>
  public enum ChsContentProperties {
    [pbr::OriginalName("UNKNOWN")] UNKNOWN = 0,
    [pbr::OriginalName("HISTORY_SIZE")] HistorySize = 1,
  }

  #endregion

}

#endregion Designer generated code
