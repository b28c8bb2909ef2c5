/*
 * Builds the file descriptor for an outgoing chat message and implements that message: a 64-bit
 * Id, three byte fields (Content, MessageToken, Token) and a ChsOutcomingMessageTypes kind. The
 * static constructor depends on ChsOutcomingMessageTypesReflection's descriptor, and the message's
 * Descriptor takes the first message type from the result. In the message class, fields equal to
 * their defaults (0, empty bytes, UNKNOWN_OUTCOMING_TYPE) are skipped on write, size, hash and
 * merge. MergeFrom(CodedInputStream) maps each tag back to its field and stores unrecognised tags
 * for re-emission.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace chats {

  /// <summary>Holder for reflection information generated from ChsOutcomingMessageDTO.proto</summary>
  public static partial class ChsOutcomingMessageDTOReflection {
    #region Descriptor
    private static pbr::FileDescriptor descriptor;

    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }

    static ChsOutcomingMessageDTOReflection() {
      // Base64 text holding the serialized file descriptor, decoded and passed to
      // FromGeneratedCode as is.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChxDaHNPdXRjb21pbmdNZXNzYWdlRFRPLnByb3RvGh5DaHNPdXRjb21pbmdN",
            "ZXNzYWdlVHlwZXMucHJvdG8igwEKFkNoc091dGNvbWluZ01lc3NhZ2VEVE8S",
            "CgoCaWQYASABKAMSDwoHY29udGVudBgCIAEoDBInCgR0eXBlGAMgASgOMhku",
            "Q2hzT3V0Y29taW5nTWVzc2FnZVR5cGVzEhQKDG1lc3NhZ2VUb2tlbhgEIAEo",
            "DBINCgV0b2tlbhgFIAEoDEI1CitjYXJ4LnJ0YS5jaGF0c2VydmVyLm1vZGVs",
            "LmRlc2NyaXB0aW9uLnByb3RvqgIFY2hhdHNiBnByb3RvMw=="));
      // The five names must follow the field order in the descriptor so that reflection binds each
      // field to the right property.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::chats.ChsOutcomingMessageTypesReflection.Descriptor },
          new pbr::GeneratedClrTypeInfo(null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::chats.ChsOutcomingMessageDTO), global::chats.ChsOutcomingMessageDTO.Parser, new[] { "Id", "Content", "Type", "MessageToken", "Token" }, null, null, null)
          }));
    }
    #endregion
  }
  #region Messages
  /// <summary>
  ///  entity. Was created this DTO for user input message.
  ///  * *
  /// </summary>
  public sealed partial class ChsOutcomingMessageDTO : pb::IMessage<ChsOutcomingMessageDTO>
  {
    private static readonly pb::MessageParser<ChsOutcomingMessageDTO> _parser = new pb::MessageParser<ChsOutcomingMessageDTO>(() => new ChsOutcomingMessageDTO());
    private pb::UnknownFieldSet _unknownFields;

    #region Fields
    /// <summary>
    /// Tags follow (field &lt;&lt; 3) | wire type: Id is varint 8, Type is varint 24, and the
    /// length-delimited byte fields are 18, 34 and 42.
    /// </summary>
    public const int IdFieldNumber = 1;
    private long id_;

    public const int ContentFieldNumber = 2;
    /// <summary>
    /// Byte fields start as ByteString.Empty, and their setters reject null, so Length can always
    /// be read.
    /// </summary>
    private pb::ByteString content_ = pb::ByteString.Empty;

    public const int TypeFieldNumber = 3;
    /// <summary>
    /// Value 0 of the enum, which is the value skipped on write and on merge.
    /// </summary>
    private global::chats.ChsOutcomingMessageTypes type_ = global::chats.ChsOutcomingMessageTypes.UNKNOWN_OUTCOMING_TYPE;

    public const int MessageTokenFieldNumber = 4;
    private pb::ByteString messageToken_ = pb::ByteString.Empty;

    public const int TokenFieldNumber = 5;
    private pb::ByteString token_ = pb::ByteString.Empty;
    #endregion

    #region Properties
    public static pb::MessageParser<ChsOutcomingMessageDTO> Parser { get { return _parser; } }

    public static pbr::MessageDescriptor Descriptor {
      get { return global::chats.ChsOutcomingMessageDTOReflection.Descriptor.MessageTypes[0]; }
    }

    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }
    #endregion

    #region Constructors
    public ChsOutcomingMessageDTO() {
    }

    public ChsOutcomingMessageDTO(ChsOutcomingMessageDTO other) : this() {
      id_ = other.id_;
      // ByteString is immutable, so the copy can share the same instances; only the unknown-field
      // set is cloned.
      content_ = other.content_;
      type_ = other.type_;
      messageToken_ = other.messageToken_;
      token_ = other.token_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    public ChsOutcomingMessageDTO Clone() {
      return new ChsOutcomingMessageDTO(this);
    }

    public long Id {
      get { return id_; }
      set {
        id_ = value;
      }
    }

    public pb::ByteString Content {
      get { return content_; }
      set {
        content_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public global::chats.ChsOutcomingMessageTypes Type {
      get { return type_; }
      set {
        type_ = value;
      }
    }

    public pb::ByteString MessageToken {
      get { return messageToken_; }
      set {
        messageToken_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public pb::ByteString Token {
      get { return token_; }
      set {
        token_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    #endregion

    #region Methods
    public override bool Equals(object other) {
      return Equals(other as ChsOutcomingMessageDTO);
    }

    public bool Equals(ChsOutcomingMessageDTO other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Id != other.Id) return false;
      // ByteString equality compares the byte contents, not the references.
      if (Content != other.Content) return false;
      if (Type != other.Type) return false;
      if (MessageToken != other.MessageToken) return false;
      if (Token != other.Token) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode() {
      int hash = 1;
      if (Id != 0L) hash ^= Id.GetHashCode();
      if (Content.Length != 0) hash ^= Content.GetHashCode();
      // Type contributes to the hash only when it differs from the zero default, in line with how
      // the other defaults are skipped.
      if (Type != global::chats.ChsOutcomingMessageTypes.UNKNOWN_OUTCOMING_TYPE) hash ^= Type.GetHashCode();
      if (MessageToken.Length != 0) hash ^= MessageToken.GetHashCode();
      if (Token.Length != 0) hash ^= Token.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    /// <summary>
    /// Fields go out in ascending field-number order, with unknown fields last.
    /// </summary>
    public void WriteTo(pb::CodedOutputStream output) {
      if (Id != 0L) {
        output.WriteRawTag(8);
        output.WriteInt64(Id);
      }
      if (Content.Length != 0) {
        output.WriteRawTag(18);
        output.WriteBytes(Content);
      }
      if (Type != global::chats.ChsOutcomingMessageTypes.UNKNOWN_OUTCOMING_TYPE) {
        output.WriteRawTag(24);
        output.WriteEnum((int) Type);
      }
      if (MessageToken.Length != 0) {
        output.WriteRawTag(34);
        output.WriteBytes(MessageToken);
      }
      if (Token.Length != 0) {
        output.WriteRawTag(42);
        output.WriteBytes(Token);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    public int CalculateSize() {
      int size = 0;
      if (Id != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Id);
      }
      if (Content.Length != 0) {
        // A byte field costs one tag byte, a varint length and the bytes themselves, so a 200-byte
        // Content adds 1 + (2 + 200) = 203.
        size += 1 + pb::CodedOutputStream.ComputeBytesSize(Content);
      }
      if (Type != global::chats.ChsOutcomingMessageTypes.UNKNOWN_OUTCOMING_TYPE) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Type);
      }
      if (MessageToken.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeBytesSize(MessageToken);
      }
      if (Token.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeBytesSize(Token);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    /// <summary>
    /// Only non-default values from other are copied, so an empty or zero field in other leaves
    /// this message's value in place; a null other is ignored.
    /// </summary>
    public void MergeFrom(ChsOutcomingMessageDTO other) {
      if (other == null) {
        return;
      }
      if (other.Id != 0L) {
        Id = other.Id;
      }
      if (other.Content.Length != 0) {
        Content = other.Content;
      }
      if (other.Type != global::chats.ChsOutcomingMessageTypes.UNKNOWN_OUTCOMING_TYPE) {
        Type = other.Type;
      }
      if (other.MessageToken.Length != 0) {
        MessageToken = other.MessageToken;
      }
      if (other.Token.Length != 0) {
        Token = other.Token;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 8: {
            Id = input.ReadInt64();
            break;
          }
          case 18: {
            Content = input.ReadBytes();
            break;
          }
          case 24: {
            // Writes the field directly with a cast, so an integer that matches no declared member
            // is still stored.
            type_ = (global::chats.ChsOutcomingMessageTypes) input.ReadEnum();
            break;
          }
          case 34: {
            MessageToken = input.ReadBytes();
            break;
          }
          case 42: {
            // A repeated tag 42 replaces the earlier Token instead of appending to it.
            Token = input.ReadBytes();
            break;
          }
        }
      }
    }
    #endregion
  }
  #endregion
}

#endregion Designer generated code
