/*
 * Declares the enum of outgoing chat message kinds and registers it in a file descriptor built
 * from embedded bytes with no dependencies. Value 0 is the proto3 default, so a message field
 * holding UNKNOWN_OUTCOMING_TYPE is not written to the wire.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace chats {

  /// <summary>Holder for reflection information generated from ChsOutcomingMessageTypes.proto</summary>
  public static partial class ChsOutcomingMessageTypesReflection {
    #region Descriptor
    private static pbr::FileDescriptor descriptor;

    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }

    static ChsOutcomingMessageTypesReflection() {
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Ch5DaHNPdXRjb21pbmdNZXNzYWdlVHlwZXMucHJvdG8qrQEKGENoc091dGNv",
            "bWluZ01lc3NhZ2VUeXBlcxIaChZVTktOT1dOX09VVENPTUlOR19UWVBFEAAS",
            "EAoMVVNFUl9NRVNTQUdFEAESFAoQVVNFUl9FTlRFUlNfUk9PTRACEhQKEFVT",
            "RVJfTEVBVkVTX1JPT00QAxISCg5TWVNURU1fTUVTU0FHRRAEEgcKA0FDSxAF",
            "EgkKBUVSUk9SEAYSDwoLUk9PTV9DTE9TRUQQB0I1CitjYXJ4LnJ0YS5jaGF0",
            "c2VydmVyLm1vZGVsLmRlc2NyaXB0aW9uLnByb3RvqgIFY2hhdHNiBnByb3Rv",
            "Mw=="));
      // No dependencies and no message types are passed; the enum is the only type registered.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[0],
          new pbr::GeneratedClrTypeInfo(new[] { typeof(global::chats.ChsOutcomingMessageTypes) }, null));
    }
    #endregion
  }
  #region Enums
  /// <summary>
  ///  Enum with type outcoming messages. Outcoming chat message use type of values.
  ///  * *
  /// </summary>
  public enum ChsOutcomingMessageTypes {
    /// <summary>
    /// OriginalName keeps the upper-case name used by the descriptor and by JSON formatting, while
    /// the C# members after this one use Pascal case.
    /// </summary>
    [pbr::OriginalName("UNKNOWN_OUTCOMING_TYPE")] UNKNOWN_OUTCOMING_TYPE = 0,
    [pbr::OriginalName("USER_MESSAGE")] UserMessage = 1,
    [pbr::OriginalName("USER_ENTERS_ROOM")] UserEntersRoom = 2,
    [pbr::OriginalName("USER_LEAVES_ROOM")] UserLeavesRoom = 3,
    [pbr::OriginalName("SYSTEM_MESSAGE")] SystemMessage = 4,
    [pbr::OriginalName("ACK")] Ack = 5,
    [pbr::OriginalName("ERROR")] Error = 6,
    [pbr::OriginalName("ROOM_CLOSED")] RoomClosed = 7,
  }

  #endregion
}

#endregion Designer generated code
