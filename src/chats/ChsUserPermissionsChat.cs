#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace chats {

  /// <summary>Holder for reflection information generated from ChsUserPermissionsChat.proto</summary>
  public static partial class ChsUserPermissionsChatReflection {

    #region Descriptor
    /// <summary>File descriptor for ChsUserPermissionsChat.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    static ChsUserPermissionsChatReflection() {
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChxDaHNVc2VyUGVybWlzc2lvbnNDaGF0LnByb3RvKlgKFkNoc1VzZXJQZXJt",
            "aXNzaW9uc0NoYXQSFgoSVU5LTk9XTl9QRVJNSVNTSU9OEAASCAoEUkVBRBAB",
            "EgkKBVdSSVRFEAISEQoNV1JJVEVfUFJJVkFURRADQjUKK2NhcngucnRhLmNo",
            "YXRzZXJ2ZXIubW9kZWwuZGVzY3JpcHRpb24ucHJvdG+qAgVjaGF0c2IGcHJv",
            "dG8z"));
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(new[] { typeof(global::chats.ChsUserPermissionsChat), }, null));
    }
    #endregion

  }
  #region Enums
  /// <summary>
  ///  Enum with the permissions a chat user is granted or denied.
  ///  * *
  /// </summary>
  public enum ChsUserPermissionsChat {
    [pbr::OriginalName("UNKNOWN_PERMISSION")] UNKNOWN_PERMISSION = 0,
    [pbr::OriginalName("READ")] Read = 1,
    [pbr::OriginalName("WRITE")] Write = 2,
    [pbr::OriginalName("WRITE_PRIVATE")] WritePrivate = 3,
  }

  #endregion

}

#endregion Designer generated code
