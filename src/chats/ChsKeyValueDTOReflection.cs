#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace chats {

  /// <summary>Holder for reflection information generated from ChsKeyValueDTO.proto</summary>
  public static partial class ChsKeyValueDTOReflection {

    #region Descriptor
    /// <summary>File descriptor for ChsKeyValueDTO.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    static ChsKeyValueDTOReflection() {
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChRDaHNLZXlWYWx1ZURUTy5wcm90byIsCg5DaHNLZXlWYWx1ZURUTxILCgNr",
            "ZXkYASABKAkSDQoFdmFsdWUYAiABKAlCNQorY2FyeC5ydGEuY2hhdHNlcnZl",
            "ci5tb2RlbC5kZXNjcmlwdGlvbi5wcm90b6oCBWNoYXRzYgZwcm90bzM="));
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::chats.ChsKeyValueDTO), global::chats.ChsKeyValueDTO.Parser, new[]{ "Key", "Value" }, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
