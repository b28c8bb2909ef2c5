/*
 * Declares the enum of room attributes, an unknown zero value and Name, and registers it in a file
 * descriptor built from embedded bytes with no dependencies.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace chats {

  /// <summary>Holder for reflection information generated from ChsRoomAttributes.proto</summary>
  public static partial class ChsRoomAttributesReflection {
    #region Descriptor
    private static pbr::FileDescriptor descriptor;

    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }

    static ChsRoomAttributesReflection() {
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChdDaHNSb29tQXR0cmlidXRlcy5wcm90byoqChFDaHNSb29tQXR0cmlidXRl",
            "cxILCgdVTktOT1dOEAASCAoEbmFtZRABQjUKK2NhcngucnRhLmNoYXRzZXJ2",
            "ZXIubW9kZWwuZGVzY3JpcHRpb24ucHJvdG+qAgVjaGF0c2IGcHJvdG8z"));
      // Only the enum is registered; there are no dependencies.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[0],
          new pbr::GeneratedClrTypeInfo(new[] { typeof(global::chats.ChsRoomAttributes) }, null));
    }
    #endregion
  }
  #region Enums
  /// <summary>
  ///  Enum with possible attributes for chat room.
  ///  * *
  /// </summary>
  public enum ChsRoomAttributes {
    [pbr::OriginalName("UNKNOWN")] UNKNOWN = 0,
    /// <summary>
    /// The descriptor uses the lower-case name "name", and OriginalName maps it to the C# member
    /// Name, so formatters emit the lower-case form.
    /// </summary>
    [pbr::OriginalName("name")] Name = 1,
  }

  #endregion
}

#endregion Designer generated code
