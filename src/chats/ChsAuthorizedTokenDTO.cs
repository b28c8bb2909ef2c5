/*
 * Protocol Buffers message for an authorized chat token: token and userId as bytes, granted and
 * denied permission lists, an additionalData string and a list of user data entries. The
 * reflection class builds the file descriptor once from embedded serialized bytes and depends on
 * the descriptors of the permission enum and the user data message. The message writes itself with
 * WriteTo and CalculateSize and reads with MergeFrom over a stream. Tags it does not know are kept
 * in _unknownFields so they survive a round trip, and empty scalars and empty lists are left off
 * the wire.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace chats {

  /// <summary>Holder for reflection information generated from ChsAuthorizedTokenDTO.proto</summary>
  public static partial class ChsAuthorizedTokenDTOReflection {

    #region Descriptor
    /// <summary>
    /// Ready once the static constructor has run; the message class reads its message type from
    /// here.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    static ChsAuthorizedTokenDTOReflection() {
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChtDaHNBdXRob3JpemVkVG9rZW5EVE8ucHJvdG8aHENoc1VzZXJQZXJtaXNz",
            "aW9uc0NoYXQucHJvdG8aFENoc1VzZXJEYXRhRFRPLnByb3RvIusBChVDaHNB",
            "dXRob3JpemVkVG9rZW5EVE8SDQoFdG9rZW4YBCABKAwSMwoSZ3JhbnRlZFBl",
            "cm1pc3Npb25zGAUgAygOMhcuQ2hzVXNlclBlcm1pc3Npb25zQ2hhdBIyChFk",
            "ZW5pZWRQZXJtaXNzaW9ucxgGIAMoDjIXLkNoc1VzZXJQZXJtaXNzaW9uc0No",
            "YXQSFgoOYWRkaXRpb25hbERhdGEYByABKAkSMgoZYWRkaXRpb25hbERhdGFD",
            "b2xsZWN0aW9ucxgIIAMoCzIPLkNoc1VzZXJEYXRhRFRPEg4KBnVzZXJJZBgJ",
            "IAEoDEI1CitjYXJ4LnJ0YS5jaGF0c2VydmVyLm1vZGVsLmRlc2NyaXB0aW9u",
            "LnByb3RvqgIFY2hhdHNiBnByb3RvMw=="));
      // Pairs the message type with its parser and the property names that reflection looks up for
      // each field.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::chats.ChsUserPermissionsChatReflection.Descriptor, global::chats.ChsUserDataDTOReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::chats.ChsAuthorizedTokenDTO), global::chats.ChsAuthorizedTokenDTO.Parser, new[]{ "Token", "GrantedPermissions", "DeniedPermissions", "AdditionalData", "AdditionalDataCollections", "UserId" }, null, null, null, null)
          }));
    }
    #endregion

  }
  #region Messages
  public sealed partial class ChsAuthorizedTokenDTO : pb::IMessage<ChsAuthorizedTokenDTO> {
    /// <summary>
    /// Every parse starts from a new empty instance, which the parser then fills through MergeFrom.
    /// </summary>
    private static readonly pb::MessageParser<ChsAuthorizedTokenDTO> _parser = new pb::MessageParser<ChsAuthorizedTokenDTO>(() => new ChsAuthorizedTokenDTO());
    /// <summary>
    /// Stays null until an unrecognized tag is read; equality, hashing, sizing and writing all
    /// include it.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<ChsAuthorizedTokenDTO> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // The file declares one message, so index 0 is this type.
      get { return global::chats.ChsAuthorizedTokenDTOReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ChsAuthorizedTokenDTO() {
    }

    /// <summary>
    /// Repeated fields are cloned so the copy's lists are independent; ByteString and string values
    /// are immutable and can be shared.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ChsAuthorizedTokenDTO(ChsAuthorizedTokenDTO other) : this() {
      token_ = other.token_;
      grantedPermissions_ = other.grantedPermissions_.Clone();
      deniedPermissions_ = other.deniedPermissions_.Clone();
      additionalData_ = other.additionalData_;
      additionalDataCollections_ = other.additionalDataCollections_.Clone();
      userId_ = other.userId_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ChsAuthorizedTokenDTO Clone() {
      return new ChsAuthorizedTokenDTO(this);
    }

    /// <summary>Field number for the "token" field.</summary>
    public const int TokenFieldNumber = 4;
    /// <summary>
    /// Defaults to empty and is never null: the setter throws on null through CheckNotNull.
    /// </summary>
    private pb::ByteString token_ = pb::ByteString.Empty;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pb::ByteString Token {
      get { return token_; }
      set {
        token_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "grantedPermissions" field.</summary>
    public const int GrantedPermissionsFieldNumber = 5;
    /// <summary>
    /// Tag 42 is (5 &lt;&lt; 3) | 2, field 5 with the length-delimited wire type, so this enum list
    /// is written packed.
    /// </summary>
    private static readonly pb::FieldCodec<global::chats.ChsUserPermissionsChat> _repeated_grantedPermissions_codec
        = pb::FieldCodec.ForEnum(42, x => (int) x, x => (global::chats.ChsUserPermissionsChat) x);
    private readonly pbc::RepeatedField<global::chats.ChsUserPermissionsChat> grantedPermissions_ = new pbc::RepeatedField<global::chats.ChsUserPermissionsChat>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<global::chats.ChsUserPermissionsChat> GrantedPermissions {
      get { return grantedPermissions_; }
    }

    /// <summary>Field number for the "deniedPermissions" field.</summary>
    public const int DeniedPermissionsFieldNumber = 6;
    /// <summary>
    /// Tag 50 is (6 &lt;&lt; 3) | 2, the packed form for field 6.
    /// </summary>
    private static readonly pb::FieldCodec<global::chats.ChsUserPermissionsChat> _repeated_deniedPermissions_codec
        = pb::FieldCodec.ForEnum(50, x => (int) x, x => (global::chats.ChsUserPermissionsChat) x);
    private readonly pbc::RepeatedField<global::chats.ChsUserPermissionsChat> deniedPermissions_ = new pbc::RepeatedField<global::chats.ChsUserPermissionsChat>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<global::chats.ChsUserPermissionsChat> DeniedPermissions {
      get { return deniedPermissions_; }
    }

    /// <summary>Field number for the "additionalData" field.</summary>
    public const int AdditionalDataFieldNumber = 7;
    private string additionalData_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string AdditionalData {
      get { return additionalData_; }
      set {
        additionalData_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "additionalDataCollections" field.</summary>
    public const int AdditionalDataCollectionsFieldNumber = 8;
    /// <summary>
    /// Tag 66 is (8 &lt;&lt; 3) | 2; each entry is written as its own length-delimited message
    /// under that tag.
    /// </summary>
    private static readonly pb::FieldCodec<global::chats.ChsUserDataDTO> _repeated_additionalDataCollections_codec
        = pb::FieldCodec.ForMessage(66, global::chats.ChsUserDataDTO.Parser);
    private readonly pbc::RepeatedField<global::chats.ChsUserDataDTO> additionalDataCollections_ = new pbc::RepeatedField<global::chats.ChsUserDataDTO>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<global::chats.ChsUserDataDTO> AdditionalDataCollections {
      get { return additionalDataCollections_; }
    }

    /// <summary>Field number for the "userId" field.</summary>
    public const int UserIdFieldNumber = 9;
    /// <summary>
    /// Same empty default and null check as Token.
    /// </summary>
    private pb::ByteString userId_ = pb::ByteString.Empty;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pb::ByteString UserId {
      get { return userId_; }
      set {
        userId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as ChsAuthorizedTokenDTO);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(ChsAuthorizedTokenDTO other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // ByteString equality compares contents, so two tokens holding the same bytes are equal.
      if (Token != other.Token) return false;
      if(!grantedPermissions_.Equals(other.grantedPermissions_)) return false;
      if(!deniedPermissions_.Equals(other.deniedPermissions_)) return false;
      if (AdditionalData != other.AdditionalData) return false;
      if(!additionalDataCollections_.Equals(other.additionalDataCollections_)) return false;
      if (UserId != other.UserId) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      // Empty scalars are left out of the hash, just as they are left off the wire; the lists
      // contribute their own hashes.
      int hash = 1;
      if (Token.Length != 0) hash ^= Token.GetHashCode();
      hash ^= grantedPermissions_.GetHashCode();
      hash ^= deniedPermissions_.GetHashCode();
      if (AdditionalData.Length != 0) hash ^= AdditionalData.GetHashCode();
      hash ^= additionalDataCollections_.GetHashCode();
      if (UserId.Length != 0) hash ^= UserId.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      // Tag 34 is (4 << 3) | 2: field 4, length-delimited.
      if (Token.Length != 0) {
        output.WriteRawTag(34);
        output.WriteBytes(Token);
      }
      // An empty list writes nothing; a non-empty enum list goes out as one packed block under tag
      // 42.
      grantedPermissions_.WriteTo(output, _repeated_grantedPermissions_codec);
      deniedPermissions_.WriteTo(output, _repeated_deniedPermissions_codec);
      if (AdditionalData.Length != 0) {
        output.WriteRawTag(58);
        output.WriteString(AdditionalData);
      }
      additionalDataCollections_.WriteTo(output, _repeated_additionalDataCollections_codec);
      if (UserId.Length != 0) {
        output.WriteRawTag(74);
        output.WriteBytes(UserId);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      if (Token.Length != 0) {
        // One byte covers the tag because field numbers below 16 fit their tag in a single byte;
        // the Compute call adds the length prefix and the bytes.
        size += 1 + pb::CodedOutputStream.ComputeBytesSize(Token);
      }
      size += grantedPermissions_.CalculateSize(_repeated_grantedPermissions_codec);
      size += deniedPermissions_.CalculateSize(_repeated_deniedPermissions_codec);
      if (AdditionalData.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(AdditionalData);
      }
      size += additionalDataCollections_.CalculateSize(_repeated_additionalDataCollections_codec);
      if (UserId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeBytesSize(UserId);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(ChsAuthorizedTokenDTO other) {
      // Merging null does nothing. Scalars are taken from other only when non-empty, and lists are
      // appended, so merging two granted permissions into one existing permission gives three.
      if (other == null) {
        return;
      }
      if (other.Token.Length != 0) {
        Token = other.Token;
      }
      grantedPermissions_.Add(other.grantedPermissions_);
      deniedPermissions_.Add(other.deniedPermissions_);
      if (other.AdditionalData.Length != 0) {
        AdditionalData = other.AdditionalData;
      }
      additionalDataCollections_.Add(other.additionalDataCollections_);
      if (other.UserId.Length != 0) {
        UserId = other.UserId;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Tags outside this message are kept rather than dropped, so writing the message again
            // preserves them.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 34: {
            Token = input.ReadBytes();
            break;
          }
          // Accepts field 5 both packed (42) and as single varints ((5 << 3) | 0 = 40);
          // AddEntriesFrom decodes either form.
          case 42:
          case 40: {
            grantedPermissions_.AddEntriesFrom(input, _repeated_grantedPermissions_codec);
            break;
          }
          // Same dual handling for field 6: 50 is packed and 48 is unpacked.
          case 50:
          case 48: {
            deniedPermissions_.AddEntriesFrom(input, _repeated_deniedPermissions_codec);
            break;
          }
          case 58: {
            AdditionalData = input.ReadString();
            break;
          }
          case 66: {
            additionalDataCollections_.AddEntriesFrom(input, _repeated_additionalDataCollections_codec);
            break;
          }
          // Tag 74 is (9 << 3) | 2; a later occurrence of userId overwrites an earlier one.
          case 74: {
            UserId = input.ReadBytes();
            break;
          }
        }
      }
    }

  }

  #endregion

}

#endregion Designer generated code
