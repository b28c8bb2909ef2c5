/*
 * Defines ChsCreateRoomInfoDTO, a protobuf message carrying optional nested credentials, a name
 * string and three lists of ChsKeyValueDTO entries, together with the reflection class that builds
 * its file descriptor. The static constructor of ChsCreateRoomInfoDTOReflection decodes embedded
 * descriptor bytes and links them to the credentials and key-value descriptors; the message's
 * Descriptor then looks itself up there. Parsing runs through MergeFrom(CodedInputStream), and
 * serializing runs through WriteTo and CalculateSize, which must agree. Each list has one static
 * codec shared by reading, writing and sizing. Unknown tags are preserved and written after the
 * known fields.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace chats {
/// <summary>Holder for reflection information generated from ChsCreateRoomInfoDTO.proto</summary>
public static class ChsCreateRoomInfoDTOReflection {
  #region Descriptor
  /// <summary>File descriptor for ChsCreateRoomInfoDTO.proto</summary>
  public static pbr::FileDescriptor Descriptor {
    get { return descriptor; }
  }
  private static pbr::FileDescriptor descriptor;

  static ChsCreateRoomInfoDTOReflection() {
    // Base64 text of the serialized descriptor. The property-name list passed below must stay
    // consistent with the fields it describes.
    byte[] descriptorData = global::System.Convert.FromBase64String(
        string.Concat(
          "ChpDaHNDcmVhdGVSb29tSW5mb0RUTy5wcm90bxolUnR1QXV0aGVudGljYXRp",
          "b25DcmVkZW50aWFsc0RUTy5wcm90bxoUQ2hzS2V5VmFsdWVEVE8ucHJvdG8i",
          "3gEKFENoc0NyZWF0ZVJvb21JbmZvRFRPEjUKC2NyZWRlbnRpYWxzGAEgASgL",
          "MiAuUnR1QXV0aGVudGljYXRpb25DcmVkZW50aWFsc0RUTxIMCgRuYW1lGAIg",
          "ASgJEikKEHB1YmxpY0F0dHJpYnV0ZXMYAyADKAsyDy5DaHNLZXlWYWx1ZURU",
          "TxIqChFwcml2YXRlQXR0cmlidXRlcxgEIAMoCzIPLkNoc0tleVZhbHVlRFRP",
          "EioKEWNvbnRlbnRQcm9wZXJ0aWVzGAUgAygLMg8uQ2hzS2V5VmFsdWVEVE9C",
          "NQorY2FyeC5ydGEuY2hhdHNlcnZlci5tb2RlbC5kZXNjcmlwdGlvbi5wcm90",
          "b6oCBWNoYXRzYgZwcm90bzM="));
    // Dependencies are passed as their own Descriptor properties, which forces those reflection
    // classes to initialise first. The property-name array binds CLR properties to the message's
    // fields by position, so its order and spelling must match the descriptor.
    descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
        new pbr::FileDescriptor[] { global::chats.RtuAuthenticationCredentialsDTOReflection.Descriptor, global::chats.ChsKeyValueDTOReflection.Descriptor, },
        new pbr::GeneratedClrTypeInfo(null, new pbr::GeneratedClrTypeInfo[] {
          new pbr::GeneratedClrTypeInfo(typeof(global::chats.ChsCreateRoomInfoDTO), global::chats.ChsCreateRoomInfoDTO.Parser, new[]{ "Credentials", "Name", "PublicAttributes", "PrivateAttributes", "ContentProperties" }, null, null, null)
        }));
  }
  #endregion
}
#region Messages
public sealed class ChsCreateRoomInfoDTO : pb::IMessage<ChsCreateRoomInfoDTO> {
  private static readonly pb::MessageParser<ChsCreateRoomInfoDTO> _parser = new pb::MessageParser<ChsCreateRoomInfoDTO>(() => new ChsCreateRoomInfoDTO());
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pb::MessageParser<ChsCreateRoomInfoDTO> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pbr::MessageDescriptor Descriptor {
    // This message is the first message type (index 0) in the file descriptor built above.
    get { return global::chats.ChsCreateRoomInfoDTOReflection.Descriptor.MessageTypes[0]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  /// <summary>
  /// Stays null until an unrecognised tag is read or merged in; WriteTo, CalculateSize and
  /// GetHashCode skip it while it is null.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public ChsCreateRoomInfoDTO() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public ChsCreateRoomInfoDTO(ChsCreateRoomInfoDTO other) : this() {
    // Credentials is cloned when present and stays null when absent. The three lists are cloned so
    // that the copy and the original can be changed independently.
    credentials_ = other.credentials_ != null ? other.credentials_.Clone() : null;
    name_ = other.name_;
    publicAttributes_ = other.publicAttributes_.Clone();
    privateAttributes_ = other.privateAttributes_.Clone();
    contentProperties_ = other.contentProperties_.Clone();
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public ChsCreateRoomInfoDTO Clone() {
    return new ChsCreateRoomInfoDTO(this);
  }

  /// <summary>Field number for the "credentials" field.</summary>
  public const int CredentialsFieldNumber = 1;
  /// <summary>
  /// Null means the field is absent: the setter accepts null, and WriteTo, CalculateSize and
  /// GetHashCode then skip it.
  /// </summary>
  private global::chats.RtuAuthenticationCredentialsDTO credentials_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public global::chats.RtuAuthenticationCredentialsDTO Credentials {
    get { return credentials_; }
    set {
      credentials_ = value;
    }
  }

  /// <summary>Field number for the "name" field.</summary>
  public const int NameFieldNumber = 2;
  private string name_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public string Name {
    get { return name_; }
    set {
      name_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "publicAttributes" field.</summary>
  public const int PublicAttributesFieldNumber = 3;
  /// <summary>
  /// Tag 26 is field 3 &lt;&lt; 3 | wire type 2. Each element is written as its own
  /// length-delimited record with this tag, and the same codec drives reading and sizing.
  /// </summary>
  private static readonly pb::FieldCodec<global::chats.ChsKeyValueDTO> _repeated_publicAttributes_codec
      = pb::FieldCodec.ForMessage(26, global::chats.ChsKeyValueDTO.Parser);
  /// <summary>
  /// Readonly and exposed through a getter only, so the list is never null and is never replaced;
  /// callers edit it in place.
  /// </summary>
  private readonly pbc::RepeatedField<global::chats.ChsKeyValueDTO> publicAttributes_ = new pbc::RepeatedField<global::chats.ChsKeyValueDTO>();
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public pbc::RepeatedField<global::chats.ChsKeyValueDTO> PublicAttributes {
    get { return publicAttributes_; }
  }

  /// <summary>Field number for the "privateAttributes" field.</summary>
  public const int PrivateAttributesFieldNumber = 4;
  /// <summary>
  /// Tag 34 is field 4, length-delimited.
  /// </summary>
  private static readonly pb::FieldCodec<global::chats.ChsKeyValueDTO> _repeated_privateAttributes_codec
      = pb::FieldCodec.ForMessage(34, global::chats.ChsKeyValueDTO.Parser);
  private readonly pbc::RepeatedField<global::chats.ChsKeyValueDTO> privateAttributes_ = new pbc::RepeatedField<global::chats.ChsKeyValueDTO>();
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public pbc::RepeatedField<global::chats.ChsKeyValueDTO> PrivateAttributes {
    get { return privateAttributes_; }
  }

  /// <summary>Field number for the "contentProperties" field.</summary>
  public const int ContentPropertiesFieldNumber = 5;
  /// <summary>
  /// Tag 42 is field 5, length-delimited.
  /// </summary>
  private static readonly pb::FieldCodec<global::chats.ChsKeyValueDTO> _repeated_contentProperties_codec
      = pb::FieldCodec.ForMessage(42, global::chats.ChsKeyValueDTO.Parser);
  private readonly pbc::RepeatedField<global::chats.ChsKeyValueDTO> contentProperties_ = new pbc::RepeatedField<global::chats.ChsKeyValueDTO>();
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public pbc::RepeatedField<global::chats.ChsKeyValueDTO> ContentProperties {
    get { return contentProperties_; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override bool Equals(object other) {
    return Equals(other as ChsCreateRoomInfoDTO);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public bool Equals(ChsCreateRoomInfoDTO other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // object.Equals handles one or both Credentials being null before calling the nested message's
    // own Equals.
    if (!object.Equals(Credentials, other.Credentials)) return false;
    if (Name != other.Name) return false;
    // Lists are equal only when they have the same count and equal elements in the same order.
    if(!publicAttributes_.Equals(other.publicAttributes_)) return false;
    if(!privateAttributes_.Equals(other.privateAttributes_)) return false;
    if(!contentProperties_.Equals(other.contentProperties_)) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override int GetHashCode() {
    int hash = 1;
    if (credentials_ != null) hash ^= Credentials.GetHashCode();
    if (Name.Length != 0) hash ^= Name.GetHashCode();
    // Lists are hashed even when empty. Every instance then XORs in the same empty-list hash, so
    // equal messages still hash equally.
    hash ^= publicAttributes_.GetHashCode();
    hash ^= privateAttributes_.GetHashCode();
    hash ^= contentProperties_.GetHashCode();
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
    if (credentials_ != null) {
      output.WriteRawTag(10);
      output.WriteMessage(Credentials);
    }
    if (Name.Length != 0) {
      output.WriteRawTag(18);
      output.WriteString(Name);
    }
    // An empty list writes nothing; otherwise one tagged record is written per element, in list
    // order.
    publicAttributes_.WriteTo(output, _repeated_publicAttributes_codec);
    privateAttributes_.WriteTo(output, _repeated_privateAttributes_codec);
    contentProperties_.WriteTo(output, _repeated_contentProperties_codec);
    if (_unknownFields != null) {
      _unknownFields.WriteTo(output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public int CalculateSize() {
    int size = 0;
    if (credentials_ != null) {
      // ComputeMessageSize includes the varint length prefix written in front of the nested
      // message's bytes.
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(Credentials);
    }
    if (Name.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(Name);
    }
    size += publicAttributes_.CalculateSize(_repeated_publicAttributes_codec);
    size += privateAttributes_.CalculateSize(_repeated_privateAttributes_codec);
    size += contentProperties_.CalculateSize(_repeated_contentProperties_codec);
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(ChsCreateRoomInfoDTO other) {
    if (other == null) {
      return;
    }
    // A present source Credentials is merged field by field into the existing one, which is
    // created empty if needed, rather than replacing it. The nested message's own MergeFrom rules
    // decide which values win.
    if (other.credentials_ != null) {
      if (credentials_ == null) {
        credentials_ = new global::chats.RtuAuthenticationCredentialsDTO();
      }
      Credentials.MergeFrom(other.Credentials);
    }
    if (other.Name.Length != 0) {
      Name = other.Name;
    }
    // Lists are appended to, not replaced, so merging the same source twice duplicates its
    // entries.
    publicAttributes_.Add(other.publicAttributes_);
    privateAttributes_.Add(other.privateAttributes_);
    contentProperties_.Add(other.contentProperties_);
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(pb::CodedInputStream input) {
    uint tag;
    while ((tag = input.ReadTag()) != 0) {
    switch(tag) {
        default:
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
          break;
        case 10: {
          // Reuses an existing credentials_, so a field 1 that appears more than once in the input
          // is merged into one object rather than the last occurrence winning.
          if (credentials_ == null) {
            credentials_ = new global::chats.RtuAuthenticationCredentialsDTO();
          }
          input.ReadMessage(credentials_);
          break;
        }
        case 18: {
          Name = input.ReadString();
          break;
        }
        case 26: {
          // AddEntriesFrom appends the element read at this tag, so each repeated occurrence of
          // tag 26 adds another entry.
          publicAttributes_.AddEntriesFrom(input, _repeated_publicAttributes_codec);
          break;
        }
        case 34: {
          privateAttributes_.AddEntriesFrom(input, _repeated_privateAttributes_codec);
          break;
        }
        case 42: {
          contentProperties_.AddEntriesFrom(input, _repeated_contentProperties_codec);
          break;
        }
      }
    }
  }
}

#endregion
}

#endregion Designer generated code
