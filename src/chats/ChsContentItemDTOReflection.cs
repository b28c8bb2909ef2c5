/*
 * Holds the reflection descriptor for the chat content item message, whose fields are Author,
 * AuthorName, RawContent, Timestamp, PreviousPlace, PremiumType, FrameHeight, AuthorGlobalId,
 * ClanName and Admin.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace chats {

  /// <summary>Holder for reflection information generated from ChsContentItemDTO.proto</summary>
  public static partial class ChsContentItemDTOReflection {

    #region Descriptor
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Builds the descriptor once, on first access, from embedded serialized bytes; the key-value
    /// and premium type descriptors are read as arguments, so they are initialized first.
    /// </summary>
    static ChsContentItemDTOReflection() {
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChdDaHNDb250ZW50SXRlbURUTy5wcm90bxoUQ2hzS2V5VmFsdWVEVE8ucHJv",
            "dG8aFENoc1ByZW1pdW1UeXBlLnByb3RvIukBChFDaHNDb250ZW50SXRlbURU",
            "TxIOCgZhdXRob3IYAiABKAwSEgoKYXV0aG9yTmFtZRgDIAEoCRISCgpyYXdD",
            "b250ZW50GAQgASgMEhEKCXRpbWVzdGFtcBgFIAEoAxIVCg1wcmV2aW91c1Bs",
            "YWNlGAYgASgFEiQKC3ByZW1pdW1UeXBlGAcgASgOMg8uQ2hzUHJlbWl1bVR5",
            "cGUSEwoLZnJhbWVIZWlnaHQYCCABKAUSFgoOYXV0aG9yR2xvYmFsSWQYCSAB",
            "KAkSEAoIY2xhbk5hbWUYCiABKAkSDQoFYWRtaW4YZSABKAhCNQorY2FyeC5y",
            "dGEuY2hhdHNlcnZlci5tb2RlbC5kZXNjcmlwdGlvbi5wcm90b6oCBWNoYXRz",
            "YgZwcm90bzM="));
      // Pairs the message type with its parser and property names so reflection can find each
      // field's accessor.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::chats.ChsKeyValueDTOReflection.Descriptor, global::chats.ChsPremiumTypeReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::chats.ChsContentItemDTO), global::chats.ChsContentItemDTO.Parser, new[]{ "Author", "AuthorName", "RawContent", "Timestamp", "PreviousPlace", "PremiumType", "FrameHeight", "AuthorGlobalId", "ClanName", "Admin" }, null, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
