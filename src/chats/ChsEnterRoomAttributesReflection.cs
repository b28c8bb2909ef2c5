/*
 * Builds the protobuf file descriptor for the ChsEnterRoomAttributes enum, once per process, from
 * descriptor bytes embedded as base64. It has no dependencies and registers that enum as its only
 * type, with no message types.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace chats {
/// <summary>Holder for reflection information generated from ChsEnterRoomAttributes.proto</summary>
public static class ChsEnterRoomAttributesReflection {
  #region Descriptor
  /// <summary>File descriptor for ChsEnterRoomAttributes.proto</summary>
  public static pbr::FileDescriptor Descriptor {
    get { return descriptor; }
  }
  private static pbr::FileDescriptor descriptor;

  /// <summary>
  /// Runs before the first access to Descriptor, so the bytes are decoded and linked only once.
  /// </summary>
  static ChsEnterRoomAttributesReflection() {
    byte[] descriptorData = global::System.Convert.FromBase64String(
        string.Concat(
          "ChxDaHNFbnRlclJvb21BdHRyaWJ1dGVzLnByb3RvKjgKFkNoc0VudGVyUm9v",
          "bUF0dHJpYnV0ZXMSCwoHVU5LTk9XThAAEhEKDVNVQlNDUklQVElPTlMQAUI1",
          "CitjYXJ4LnJ0YS5jaGF0c2VydmVyLm1vZGVsLmRlc2NyaXB0aW9uLnByb3Rv",
          "qgIFY2hhdHNiBnByb3RvMw=="));
    descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
        new pbr::FileDescriptor[] { },
        new pbr::GeneratedClrTypeInfo(new[] { typeof(global::chats.ChsEnterRoomAttributes), }, null));
  }
  #endregion
}
}
#endregion Designer generated code
