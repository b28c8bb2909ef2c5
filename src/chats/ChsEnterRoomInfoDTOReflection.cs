/*
 * Builds the protobuf file descriptor for the ChsEnterRoomInfoDTO message, once per process, from
 * descriptor bytes embedded as base64. Its four dependency descriptors are read first, which
 * initialises those reflection classes before this one finishes. The descriptor registers no enums
 * and one message. That message's fields are bound to the properties Token, Content, UsersInRoom,
 * PublicAttributes, RoomId and TemporallyDeniedPermissions, and ChsEnterRoomInfoDTO.Parser is
 * wired in for parsing.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace chats {
/// <summary>Holder for reflection information generated from ChsEnterRoomInfoDTO.proto</summary>
public static class ChsEnterRoomInfoDTOReflection {
  #region Descriptor
  /// <summary>File descriptor for ChsEnterRoomInfoDTO.proto</summary>
  public static pbr::FileDescriptor Descriptor {
    get { return descriptor; }
  }
  private static pbr::FileDescriptor descriptor;

  static ChsEnterRoomInfoDTOReflection() {
    byte[] descriptorData = global::System.Convert.FromBase64String(
        string.Concat(
          "ChlDaHNFbnRlclJvb21JbmZvRFRPLnByb3RvGhtDaHNBdXRob3JpemVkVG9r",
          "ZW5EVE8ucHJvdG8aG0Noc1Jvb21IaXN0b3J5SXRlbURUTy5wcm90bxoUQ2hz",
          "VXNlckluZm9EVE8ucHJvdG8aFENoc0tleVZhbHVlRFRPLnByb3RvIvwBChND",
          "aHNFbnRlclJvb21JbmZvRFRPEiUKBXRva2VuGAEgASgLMhYuQ2hzQXV0aG9y",
          "aXplZFRva2VuRFRPEicKB2NvbnRlbnQYAiADKAsyFi5DaHNSb29tSGlzdG9y",
          "eUl0ZW1EVE8SJAoLdXNlcnNJblJvb20YAyADKAsyDy5DaHNVc2VySW5mb0RU",
          "TxIpChBwdWJsaWNBdHRyaWJ1dGVzGAQgAygLMg8uQ2hzS2V5VmFsdWVEVE8S",
          "DgoGcm9vbUlkGAUgASgJEjQKG3RlbXBvcmFsbHlEZW5pZWRQZXJtaXNzaW9u",
          "cxgGIAMoCzIPLkNoc0tleVZhbHVlRFRPQjUKK2NhcngucnRhLmNoYXRzZXJ2",
          "ZXIubW9kZWwuZGVzY3JpcHRpb24ucHJvdG+qAgVjaGF0c2IGcHJvdG8z"));
    // The property-name array must keep the descriptor's field order, because names are paired
    // with fields by position.
    descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
        new pbr::FileDescriptor[] { global::chats.ChsAuthorizedTokenDTOReflection.Descriptor, global::chats.ChsRoomHistoryItemDTOReflection.Descriptor, global::chats.ChsUserInfoDTOReflection.Descriptor, global::chats.ChsKeyValueDTOReflection.Descriptor, },
        new pbr::GeneratedClrTypeInfo(null, new pbr::GeneratedClrTypeInfo[] {
          new pbr::GeneratedClrTypeInfo(typeof(global::chats.ChsEnterRoomInfoDTO), global::chats.ChsEnterRoomInfoDTO.Parser, new[]{ "Token", "Content", "UsersInRoom", "PublicAttributes", "RoomId", "TemporallyDeniedPermissions" }, null, null, null)
        }));
  }
  #endregion
}
}
#endregion Designer generated code
