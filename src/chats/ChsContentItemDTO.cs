/*
 * Defines ChsContentItemDTO, a protobuf message holding an author as raw bytes, a display name,
 * raw content bytes, a 64-bit timestamp, two ints, a ChsPremiumType enum, two more strings and an
 * admin flag. Values arrive through the property setters, the copy constructor, or the two
 * MergeFrom overloads. WriteTo and CalculateSize turn the message back into wire bytes and must
 * agree byte for byte. Every field follows proto3 rules: a default value (empty, zero, false,
 * UNKNOWN_PREMIUM_TYPE) is never written, hashed or merged. Tags that match no known field are
 * kept in _unknownFields and written back after the known fields.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace chats {
#region Messages
public sealed class ChsContentItemDTO : pb::IMessage<ChsContentItemDTO> {
  /// <summary>
  /// Shared parser; its factory gives each parse a fresh empty instance, which
  /// MergeFrom(CodedInputStream) then fills.
  /// </summary>
  private static readonly pb::MessageParser<ChsContentItemDTO> _parser = new pb::MessageParser<ChsContentItemDTO>(() => new ChsContentItemDTO());
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pb::MessageParser<ChsContentItemDTO> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pbr::MessageDescriptor Descriptor {
    // This message is the first message type (index 0) in the file descriptor exposed by
    // ChsContentItemDTOReflection.
    get { return global::chats.ChsContentItemDTOReflection.Descriptor.MessageTypes[0]; }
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
  public ChsContentItemDTO() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public ChsContentItemDTO(ChsContentItemDTO other) : this() {
    // Plain assignments are enough here because ByteString and string values are immutable and the
    // other fields are value types. Only _unknownFields needs an explicit clone.
    author_ = other.author_;
    authorName_ = other.authorName_;
    rawContent_ = other.rawContent_;
    timestamp_ = other.timestamp_;
    previousPlace_ = other.previousPlace_;
    premiumType_ = other.premiumType_;
    frameHeight_ = other.frameHeight_;
    authorGlobalId_ = other.authorGlobalId_;
    clanName_ = other.clanName_;
    admin_ = other.admin_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public ChsContentItemDTO Clone() {
    return new ChsContentItemDTO(this);
  }

  /// <summary>Field number for the "author" field.</summary>
  public const int AuthorFieldNumber = 2;
  private pb::ByteString author_ = pb::ByteString.Empty;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public pb::ByteString Author {
    get { return author_; }
    set {
      // Null is rejected with an ArgumentNullException; an empty ByteString is the unset value
      // instead.
      author_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "author_name" field.</summary>
  public const int AuthorNameFieldNumber = 3;
  private string authorName_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public string AuthorName {
    get { return authorName_; }
    set {
      authorName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "raw_content" field.</summary>
  public const int RawContentFieldNumber = 4;
  private pb::ByteString rawContent_ = pb::ByteString.Empty;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public pb::ByteString RawContent {
    get { return rawContent_; }
    set {
      rawContent_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "timestamp" field.</summary>
  public const int TimestampFieldNumber = 5;
  private long timestamp_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public long Timestamp {
    get { return timestamp_; }
    set {
      timestamp_ = value;
    }
  }

  /// <summary>Field number for the "previous_place" field.</summary>
  public const int PreviousPlaceFieldNumber = 6;
  private int previousPlace_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public int PreviousPlace {
    get { return previousPlace_; }
    set {
      previousPlace_ = value;
    }
  }

  /// <summary>Field number for the "premium_type" field.</summary>
  public const int PremiumTypeFieldNumber = 7;
  /// <summary>
  /// Defaults to UNKNOWN_PREMIUM_TYPE, which counts as unset, so it is neither written, hashed nor
  /// merged.
  /// </summary>
  private global::chats.ChsPremiumType premiumType_ = global::chats.ChsPremiumType.UNKNOWN_PREMIUM_TYPE;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public global::chats.ChsPremiumType PremiumType {
    get { return premiumType_; }
    set {
      premiumType_ = value;
    }
  }

  /// <summary>Field number for the "frame_height" field.</summary>
  public const int FrameHeightFieldNumber = 8;
  private int frameHeight_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public int FrameHeight {
    get { return frameHeight_; }
    set {
      frameHeight_ = value;
    }
  }

  /// <summary>Field number for the "author_global_id" field.</summary>
  public const int AuthorGlobalIdFieldNumber = 9;
  private string authorGlobalId_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public string AuthorGlobalId {
    get { return authorGlobalId_; }
    set {
      authorGlobalId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "clan_name" field.</summary>
  public const int ClanNameFieldNumber = 10;
  private string clanName_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public string ClanName {
    get { return clanName_; }
    set {
      clanName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "admin" field.</summary>
  public const int AdminFieldNumber = 101;
  /// <summary>
  /// Field number 101 makes this the only field whose tag needs two varint bytes; see WriteTo and
  /// CalculateSize.
  /// </summary>
  private bool admin_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public bool Admin {
    get { return admin_; }
    set {
      admin_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override bool Equals(object other) {
    return Equals(other as ChsContentItemDTO);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public bool Equals(ChsContentItemDTO other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // ByteString and string comparisons here are by content, so two separately parsed messages
    // with the same bytes compare equal.
    if (Author != other.Author) return false;
    if (AuthorName != other.AuthorName) return false;
    if (RawContent != other.RawContent) return false;
    if (Timestamp != other.Timestamp) return false;
    if (PreviousPlace != other.PreviousPlace) return false;
    if (PremiumType != other.PremiumType) return false;
    if (FrameHeight != other.FrameHeight) return false;
    if (AuthorGlobalId != other.AuthorGlobalId) return false;
    if (ClanName != other.ClanName) return false;
    if (Admin != other.Admin) return false;
    // Unknown fields take part too, so messages that differ only in unrecognised data are unequal.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override int GetHashCode() {
    // Starts at 1 and XORs in only non-default fields, so an all-default message with no unknown
    // fields hashes to exactly 1.
    int hash = 1;
    if (Author.Length != 0) hash ^= Author.GetHashCode();
    if (AuthorName.Length != 0) hash ^= AuthorName.GetHashCode();
    if (RawContent.Length != 0) hash ^= RawContent.GetHashCode();
    if (Timestamp != 0L) hash ^= Timestamp.GetHashCode();
    if (PreviousPlace != 0) hash ^= PreviousPlace.GetHashCode();
    if (PremiumType != global::chats.ChsPremiumType.UNKNOWN_PREMIUM_TYPE) hash ^= PremiumType.GetHashCode();
    if (FrameHeight != 0) hash ^= FrameHeight.GetHashCode();
    if (AuthorGlobalId.Length != 0) hash ^= AuthorGlobalId.GetHashCode();
    if (ClanName.Length != 0) hash ^= ClanName.GetHashCode();
    if (Admin != false) hash ^= Admin.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override string ToString() {
    // Produces JSON text for debugging, not a form meant to be parsed back.
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void WriteTo(pb::CodedOutputStream output) {
    // Each tag is (field number << 3) | wire type. For example, 18 is field 2 with wire type 2
    // (length-delimited), and 40 is field 5 with wire type 0 (varint). Fields are written in
    // field-number order and only when non-default.
    if (Author.Length != 0) {
      output.WriteRawTag(18);
      output.WriteBytes(Author);
    }
    if (AuthorName.Length != 0) {
      output.WriteRawTag(26);
      output.WriteString(AuthorName);
    }
    if (RawContent.Length != 0) {
      output.WriteRawTag(34);
      output.WriteBytes(RawContent);
    }
    if (Timestamp != 0L) {
      output.WriteRawTag(40);
      output.WriteInt64(Timestamp);
    }
    if (PreviousPlace != 0) {
      output.WriteRawTag(48);
      output.WriteInt32(PreviousPlace);
    }
    if (PremiumType != global::chats.ChsPremiumType.UNKNOWN_PREMIUM_TYPE) {
      output.WriteRawTag(56);
      // The enum goes out as its int value, so numbers outside the declared members still
      // round-trip.
      output.WriteEnum((int) PremiumType);
    }
    if (FrameHeight != 0) {
      output.WriteRawTag(64);
      output.WriteInt32(FrameHeight);
    }
    if (AuthorGlobalId.Length != 0) {
      output.WriteRawTag(74);
      output.WriteString(AuthorGlobalId);
    }
    if (ClanName.Length != 0) {
      output.WriteRawTag(82);
      output.WriteString(ClanName);
    }
    if (Admin != false) {
      // Field 101, varint type: 101 << 3 = 808. As a varint, the low 7 bits give 808 & 127 = 40,
      // which with the continuation bit set becomes 168; the next byte is 808 >> 7 = 6. The result
      // is the two bytes 168, 6.
      output.WriteRawTag(168, 6);
      output.WriteBool(Admin);
    }
    if (_unknownFields != null) {
      // Unknown fields are appended after all known fields, whatever their position in the
      // original input.
      _unknownFields.WriteTo(output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public int CalculateSize() {
    // Must mirror WriteTo exactly: the count returned has to equal the bytes WriteTo emits. Each
    // "1 +" is the one-byte tag of fields 2 to 10.
    int size = 0;
    if (Author.Length != 0) {
      // ComputeBytesSize counts the length prefix as well as the payload. For example, a 3-byte
      // Author costs 1 tag + 1 length + 3 = 5 bytes.
      size += 1 + pb::CodedOutputStream.ComputeBytesSize(Author);
    }
    if (AuthorName.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(AuthorName);
    }
    if (RawContent.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeBytesSize(RawContent);
    }
    if (Timestamp != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(Timestamp);
    }
    if (PreviousPlace != 0) {
      size += 1 + pb::CodedOutputStream.ComputeInt32Size(PreviousPlace);
    }
    if (PremiumType != global::chats.ChsPremiumType.UNKNOWN_PREMIUM_TYPE) {
      size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) PremiumType);
    }
    if (FrameHeight != 0) {
      size += 1 + pb::CodedOutputStream.ComputeInt32Size(FrameHeight);
    }
    if (AuthorGlobalId.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(AuthorGlobalId);
    }
    if (ClanName.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(ClanName);
    }
    if (Admin != false) {
      // Two tag bytes (168, 6) plus one byte for the bool value.
      size += 2 + 1;
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(ChsContentItemDTO other) {
    // A null source is ignored rather than rejected.
    if (other == null) {
      return;
    }
    // Only non-default source values overwrite this instance, so merging can never reset a field
    // to empty, zero or false. For example, merging a source whose Timestamp is 0 keeps the
    // current Timestamp.
    if (other.Author.Length != 0) {
      Author = other.Author;
    }
    if (other.AuthorName.Length != 0) {
      AuthorName = other.AuthorName;
    }
    if (other.RawContent.Length != 0) {
      RawContent = other.RawContent;
    }
    if (other.Timestamp != 0L) {
      Timestamp = other.Timestamp;
    }
    if (other.PreviousPlace != 0) {
      PreviousPlace = other.PreviousPlace;
    }
    if (other.PremiumType != global::chats.ChsPremiumType.UNKNOWN_PREMIUM_TYPE) {
      PremiumType = other.PremiumType;
    }
    if (other.FrameHeight != 0) {
      FrameHeight = other.FrameHeight;
    }
    if (other.AuthorGlobalId.Length != 0) {
      AuthorGlobalId = other.AuthorGlobalId;
    }
    if (other.ClanName.Length != 0) {
      ClanName = other.ClanName;
    }
    if (other.Admin != false) {
      Admin = other.Admin;
    }
    // Unknown fields from both messages are combined rather than replaced.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(pb::CodedInputStream input) {
    uint tag;
    // ReadTag returns 0 at the end of the input, which ends the loop. A field seen twice keeps its
    // last value because each case overwrites.
    while ((tag = input.ReadTag()) != 0) {
    switch(tag) {
        default:
          // Any tag not listed is stored as unknown instead of failing. This includes a known
          // field number arriving with a different wire type, such as 16 (field 2 as a varint).
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
          break;
        case 18: {
          Author = input.ReadBytes();
          break;
        }
        case 26: {
          AuthorName = input.ReadString();
          break;
        }
        case 34: {
          RawContent = input.ReadBytes();
          break;
        }
        case 40: {
          Timestamp = input.ReadInt64();
          break;
        }
        case 48: {
          PreviousPlace = input.ReadInt32();
          break;
        }
        case 56: {
          // Assigns the backing field directly and casts whatever int was read, so numbers not
          // declared in ChsPremiumType are kept as they are.
          premiumType_ = (global::chats.ChsPremiumType) input.ReadEnum();
          break;
        }
        case 64: {
          FrameHeight = input.ReadInt32();
          break;
        }
        case 74: {
          AuthorGlobalId = input.ReadString();
          break;
        }
        case 82: {
          ClanName = input.ReadString();
          break;
        }
        // 808 is the decoded tag of field 101 with wire type 0, read from the bytes 168, 6.
        case 808: {
          Admin = input.ReadBool();
          break;
        }
      }
    }
  }
}

#endregion
}

#endregion Designer generated code
