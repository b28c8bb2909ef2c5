/*
 * Holds one key/value pair of strings as a protocol buffers message and converts it to and from
 * the binary wire format. Both strings start empty and the setters reject null, so every method
 * can test Length instead of checking for null. WriteTo and CalculateSize visit the same fields in
 * the same order and skip empty strings, so the size they report matches what is written.
 * MergeFrom(CodedInputStream) reads the bytes back and keeps tags it does not recognise in
 * _unknownFields, which WriteTo emits again after the known fields.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace chats {

  #region Messages
  /// <summary>
  ///  entity. For exchange key-value elements was created this DTO.
  ///  * *
  /// </summary>
  public sealed partial class ChsKeyValueDTO : pb::IMessage<ChsKeyValueDTO>
  {
    /// <summary>
    /// Shared parser whose factory creates a fresh empty instance that is then filled through
    /// MergeFrom(CodedInputStream).
    /// </summary>
    private static readonly pb::MessageParser<ChsKeyValueDTO> _parser = new pb::MessageParser<ChsKeyValueDTO>(() => new ChsKeyValueDTO());
    /// <summary>
    /// Stays null until an unrecognised tag is read or another message's unknown fields are merged
    /// in, so each method tests for null before using it.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    #region Fields
    /// <summary>
    /// Field number 1 with the length-delimited wire type gives the tag byte (1 &lt;&lt; 3) | 2 =
    /// 10 used in WriteTo and MergeFrom; field 2 gives 18 the same way.
    /// </summary>
    public const int KeyFieldNumber = 1;
    private string key_ = "";

    public const int ValueFieldNumber = 2;
    private string value_ = "";
    #endregion

    #region Properties
    public static pb::MessageParser<ChsKeyValueDTO> Parser { get { return _parser; } }

    public static pbr::MessageDescriptor Descriptor {
      get { return global::chats.ChsKeyValueDTOReflection.Descriptor.MessageTypes[0]; }
    }

    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }
    #endregion

    #region Constructors
    public ChsKeyValueDTO() {
    }

    /// <summary>
    /// Strings are immutable and can be shared, but the unknown-field set is cloned so later merges
    /// into the copy do not reach the original.
    /// </summary>
    public ChsKeyValueDTO(ChsKeyValueDTO other) : this() {
      key_ = other.key_;
      value_ = other.value_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    public ChsKeyValueDTO Clone() {
      return new ChsKeyValueDTO(this);
    }

    public string Key {
      get { return key_; }
      set {
        // Throws ArgumentNullException on null, which leaves the empty string as the only unset
        // state.
        key_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public string Value {
      get { return value_; }
      set {
        value_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    #endregion

    #region Methods
    public override bool Equals(object other) {
      return Equals(other as ChsKeyValueDTO);
    }

    /// <summary>
    /// Equal only when both strings match by value and the unknown-field sets are equal; a null
    /// argument is never equal.
    /// </summary>
    public bool Equals(ChsKeyValueDTO other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Key != other.Key) return false;
      if (Value != other.Value) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode() {
      int hash = 1;
      // Empty strings add nothing to the hash, so a message with only default fields and no
      // unknown fields hashes to 1.
      if (Key.Length != 0) hash ^= Key.GetHashCode();
      if (Value.Length != 0) hash ^= Value.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(pb::CodedOutputStream output) {
      // An empty string is the default and is not written at all; a reader sees it as empty
      // anyway.
      if (Key.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(Key);
      }
      if (Value.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(Value);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    public int CalculateSize() {
      int size = 0;
      // Each present string costs one tag byte plus a length prefix and its UTF-8 bytes, so Key
      // "ab" adds 1 + (1 + 2) = 4.
      if (Key.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Key);
      }
      if (Value.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Value);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    /// <summary>
    /// Only non-empty values from other overwrite this one, so a merge can never reset a field to
    /// empty; a null other is ignored.
    /// </summary>
    public void MergeFrom(ChsKeyValueDTO other) {
      if (other == null) {
        return;
      }
      if (other.Key.Length != 0) {
        Key = other.Key;
      }
      if (other.Value.Length != 0) {
        Value = other.Value;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // ReadTag returns 0 at the end of input, which ends the loop; if a tag appears twice, the
      // later value wins.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Unknown tags are stored rather than dropped so they survive a read-then-write round
            // trip.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 10: {
            Key = input.ReadString();
            break;
          }
          case 18: {
            Value = input.ReadString();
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
