/*
 * Builds the protobuf file descriptor for the ChsContentProperties enum, once per process, from
 * descriptor bytes embedded as base64. The descriptor has no dependencies and registers that enum
 * as its only type, with no message types.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace chats {
/// <summary>Holder for reflection information generated from ChsContentProperties.proto</summary>
public static class ChsContentPropertiesReflection {
  #region Descriptor
  /// <summary>File descriptor for ChsContentProperties.proto</summary>
  public static pbr::FileDescriptor Descriptor {
    get { return descriptor; }
  }
  private static pbr::FileDescriptor descriptor;

  /// <summary>
  /// Runs before the first access to Descriptor, so the bytes are decoded and linked only once.
  /// </summary>
  static ChsContentPropertiesReflection() {
    byte[] descriptorData = global::System.Convert.FromBase64String(
        string.Concat(
          "ChpDaHNDb250ZW50UHJvcGVydGllcy5wcm90byo1ChRDaHNDb250ZW50UHJv",
          "cGVydGllcxILCgdVTktOT1dOEAASEAoMSElTVE9SWV9TSVpFEAFCNQorY2Fy",
          "eC5ydGEuY2hhdHNlcnZlci5tb2RlbC5kZXNjcmlwdGlvbi5wcm90b6oCBWNo",
          "YXRzYgZwcm90bzM="));
    descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
        new pbr::FileDescriptor[] { },
        new pbr::GeneratedClrTypeInfo(new[] { typeof(global::chats.ChsContentProperties), }, null));
  }
  #endregion
}
}
#endregion Designer generated code
