#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace chats {

  #region Enums
  /// <summary>
  ///  Enum with the attributes of entering a chat room.
  ///  * *
  /// </summary>
  public enum ChsEnterRoomAttributes {
    [pbr::OriginalName("UNKNOWN")] UNKNOWN = 0,
    [pbr::OriginalName("SUBSCRIPTIONS")] Subscriptions = 1,
  }

  #endregion

}

#endregion Designer generated code
