#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace chats {

  /// <summary>Holder for reflection information generated from ChsErrorTypes.proto</summary>
  public static partial class ChsErrorTypesReflection {

    #region Descriptor
    /// <summary>File descriptor for ChsErrorTypes.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    static ChsErrorTypesReflection() {
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChNDaHNFcnJvclR5cGVzLnByb3RvKo4BCg1DaHNFcnJvclR5cGVzEhYKElVO",
            "S05PV05fRVJST1JfVFlQRRAAEhgKFE5PX01FU1NBR0VfUkVDRUlWRVJTEAES",
            "EQoNTk9fUEVSTUlTU0lPThACEhIKDlJPT01fTk9UX0ZPVU5EEAMSEwoPQkFE",
            "X0NSRURFTlRJQUxTEAQSDwoLQkFEX1JFUVVFU1QQBUI1CitjYXJ4LnJ0YS5j",
            "aGF0c2VydmVyLm1vZGVsLmRlc2NyaXB0aW9uLnByb3RvqgIFY2hhdHNiBnBy",
            "b3RvMw=="));
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(new[] { typeof(global::chats.ChsErrorTypes), }, null));
    }
    #endregion

  }
  #region Enums
  /// <summary>
  ///  Enum with the kinds of errors the chat server answers a request with.
  ///  * *
  /// </summary>
  public enum ChsErrorTypes {
    [pbr::OriginalName("UNKNOWN_ERROR_TYPE")] UNKNOWN_ERROR_TYPE = 0,
    [pbr::OriginalName("NO_MESSAGE_RECEIVERS")] NoMessageReceivers = 1,
    [pbr::OriginalName("NO_PERMISSION")] NoPermission = 2,
    [pbr::OriginalName("ROOM_NOT_FOUND")] RoomNotFound = 3,
    [pbr::OriginalName("BAD_CREDENTIALS")] BadCredentials = 4,
    [pbr::OriginalName("BAD_REQUEST")] BadRequest = 5,
  }

  #endregion

}

#endregion Designer generated code
