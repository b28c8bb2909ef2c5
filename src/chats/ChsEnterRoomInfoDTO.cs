#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace chats {

  #region Messages
  /// <summary>
  ///  entity. What the user gets on entering a room: its token, the history, the users and the attributes.
  ///  * *
  /// </summary>
  public sealed partial class ChsEnterRoomInfoDTO : pb::IMessage<ChsEnterRoomInfoDTO> {
    private static readonly pb::MessageParser<ChsEnterRoomInfoDTO> _parser = new pb::MessageParser<ChsEnterRoomInfoDTO>(() => new ChsEnterRoomInfoDTO());
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<ChsEnterRoomInfoDTO> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      get { return global::chats.ChsEnterRoomInfoDTOReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ChsEnterRoomInfoDTO() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ChsEnterRoomInfoDTO(ChsEnterRoomInfoDTO other) : this() {
      token_ = other.token_ != null ? other.token_.Clone() : null;
      content_ = other.content_.Clone();
      usersInRoom_ = other.usersInRoom_.Clone();
      publicAttributes_ = other.publicAttributes_.Clone();
      roomId_ = other.roomId_;
      temporallyDeniedPermissions_ = other.temporallyDeniedPermissions_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ChsEnterRoomInfoDTO Clone() {
      return new ChsEnterRoomInfoDTO(this);
    }

    /// <summary>Field number for the "token" field.</summary>
    public const int TokenFieldNumber = 1;
    private global::chats.ChsAuthorizedTokenDTO token_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::chats.ChsAuthorizedTokenDTO Token {
      get { return token_; }
      set {
        token_ = value;
      }
    }

    /// <summary>Field number for the "content" field.</summary>
    public const int ContentFieldNumber = 2;
    private static readonly pb::FieldCodec<global::chats.ChsRoomHistoryItemDTO> _repeated_content_codec
        = pb::FieldCodec.ForMessage(18, global::chats.ChsRoomHistoryItemDTO.Parser);
    private readonly pbc::RepeatedField<global::chats.ChsRoomHistoryItemDTO> content_ = new pbc::RepeatedField<global::chats.ChsRoomHistoryItemDTO>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<global::chats.ChsRoomHistoryItemDTO> Content {
      get { return content_; }
    }

    /// <summary>Field number for the "usersInRoom" field.</summary>
    public const int UsersInRoomFieldNumber = 3;
    private static readonly pb::FieldCodec<global::chats.ChsUserInfoDTO> _repeated_usersInRoom_codec
        = pb::FieldCodec.ForMessage(26, global::chats.ChsUserInfoDTO.Parser);
    private readonly pbc::RepeatedField<global::chats.ChsUserInfoDTO> usersInRoom_ = new pbc::RepeatedField<global::chats.ChsUserInfoDTO>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<global::chats.ChsUserInfoDTO> UsersInRoom {
      get { return usersInRoom_; }
    }

    /// <summary>Field number for the "publicAttributes" field.</summary>
    public const int PublicAttributesFieldNumber = 4;
    private static readonly pb::FieldCodec<global::chats.ChsKeyValueDTO> _repeated_publicAttributes_codec
        = pb::FieldCodec.ForMessage(34, global::chats.ChsKeyValueDTO.Parser);
    private readonly pbc::RepeatedField<global::chats.ChsKeyValueDTO> publicAttributes_ = new pbc::RepeatedField<global::chats.ChsKeyValueDTO>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<global::chats.ChsKeyValueDTO> PublicAttributes {
      get { return publicAttributes_; }
    }

    /// <summary>Field number for the "roomId" field.</summary>
    public const int RoomIdFieldNumber = 5;
    private string roomId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string RoomId {
      get { return roomId_; }
      set {
        roomId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "temporallyDeniedPermissions" field.</summary>
    public const int TemporallyDeniedPermissionsFieldNumber = 6;
    private static readonly pb::FieldCodec<global::chats.ChsKeyValueDTO> _repeated_temporallyDeniedPermissions_codec
        = pb::FieldCodec.ForMessage(50, global::chats.ChsKeyValueDTO.Parser);
    private readonly pbc::RepeatedField<global::chats.ChsKeyValueDTO> temporallyDeniedPermissions_ = new pbc::RepeatedField<global::chats.ChsKeyValueDTO>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<global::chats.ChsKeyValueDTO> TemporallyDeniedPermissions {
      get { return temporallyDeniedPermissions_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as ChsEnterRoomInfoDTO);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(ChsEnterRoomInfoDTO other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (!object.Equals(Token, other.Token)) return false;
      if(!content_.Equals(other.content_)) return false;
      if(!usersInRoom_.Equals(other.usersInRoom_)) return false;
      if(!publicAttributes_.Equals(other.publicAttributes_)) return false;
      if (RoomId != other.RoomId) return false;
      if(!temporallyDeniedPermissions_.Equals(other.temporallyDeniedPermissions_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      if (token_ != null) hash ^= Token.GetHashCode();
      hash ^= content_.GetHashCode();
      hash ^= usersInRoom_.GetHashCode();
      hash ^= publicAttributes_.GetHashCode();
      if (RoomId.Length != 0) hash ^= RoomId.GetHashCode();
      hash ^= temporallyDeniedPermissions_.GetHashCode();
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
      if (token_ != null) {
        output.WriteRawTag(10);
        output.WriteMessage(Token);
      }
      content_.WriteTo(output, _repeated_content_codec);
      usersInRoom_.WriteTo(output, _repeated_usersInRoom_codec);
      publicAttributes_.WriteTo(output, _repeated_publicAttributes_codec);
      if (RoomId.Length != 0) {
        output.WriteRawTag(42);
        output.WriteString(RoomId);
      }
      temporallyDeniedPermissions_.WriteTo(output, _repeated_temporallyDeniedPermissions_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      if (token_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Token);
      }
      size += content_.CalculateSize(_repeated_content_codec);
      size += usersInRoom_.CalculateSize(_repeated_usersInRoom_codec);
      size += publicAttributes_.CalculateSize(_repeated_publicAttributes_codec);
      if (RoomId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(RoomId);
      }
      size += temporallyDeniedPermissions_.CalculateSize(_repeated_temporallyDeniedPermissions_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(ChsEnterRoomInfoDTO other) {
      if (other == null) {
        return;
      }
      if (other.token_ != null) {
        if (token_ == null) {
          Token = new global::chats.ChsAuthorizedTokenDTO();
        }
        Token.MergeFrom(other.Token);
      }
      content_.Add(other.content_);
      usersInRoom_.Add(other.usersInRoom_);
      publicAttributes_.Add(other.publicAttributes_);
      if (other.RoomId.Length != 0) {
        RoomId = other.RoomId;
      }
      temporallyDeniedPermissions_.Add(other.temporallyDeniedPermissions_);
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
            if (token_ == null) {
              Token = new global::chats.ChsAuthorizedTokenDTO();
            }
            input.ReadMessage(Token);
            break;
          }
          case 18: {
            content_.AddEntriesFrom(input, _repeated_content_codec);
            break;
          }
          case 26: {
            usersInRoom_.AddEntriesFrom(input, _repeated_usersInRoom_codec);
            break;
          }
          case 34: {
            publicAttributes_.AddEntriesFrom(input, _repeated_publicAttributes_codec);
            break;
          }
          case 42: {
            RoomId = input.ReadString();
            break;
          }
          case 50: {
            temporallyDeniedPermissions_.AddEntriesFrom(input, _repeated_temporallyDeniedPermissions_codec);
            break;
          }
        }
      }
    }

  }

  #endregion

}

#endregion Designer generated code
