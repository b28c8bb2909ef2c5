/*
 * Builds the file descriptor for a room search request and implements that message, which holds an
 * index name and an attribute value as strings. The static constructor builds the descriptor with
 * no dependencies, and the message's Descriptor takes the first message type from it. Both strings
 * default to empty, their setters reject null, and empty values are skipped on write, size, hash
 * and merge. MergeFrom(CodedInputStream) reads tags 10 and 18 back into the two properties and
 * keeps any other tag in _unknownFields.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace chats {

  /// <summary>Holder for reflection information generated from ChsRoomByAttributeRequestDTO.proto</summary>
  public static partial class ChsRoomByAttributeRequestDTOReflection {
    #region Descriptor
    /// <summary>
    /// Assigned once in the static constructor, before any read of Descriptor.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }

    static ChsRoomByAttributeRequestDTOReflection() {
      // Base64 text holding the serialized file descriptor, decoded and passed on unchanged.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CiJDaHNSb29tQnlBdHRyaWJ1dGVSZXF1ZXN0RFRPLnByb3RvIkkKHENoc1Jv",
            "b21CeUF0dHJpYnV0ZVJlcXVlc3REVE8SEQoJaW5kZXhOYW1lGAEgASgJEhYK",
            "DmF0dHJpYnV0ZVZhbHVlGAIgASgJQjUKK2NhcngucnRhLmNoYXRzZXJ2ZXIu",
            "bW9kZWwuZGVzY3JpcHRpb24ucHJvdG+qAgVjaGF0c2IGcHJvdG8z"));
      // The empty dependency array means the message uses no types from other descriptors; the
      // names array follows the field order IndexName, AttributeValue.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[0],
          new pbr::GeneratedClrTypeInfo(null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::chats.ChsRoomByAttributeRequestDTO), global::chats.ChsRoomByAttributeRequestDTO.Parser, new[] { "IndexName", "AttributeValue" }, null, null, null)
          }));
    }
    #endregion
  }
  #region Messages
  /// <summary>
  ///  entity. Was created this DTO for search room by attribute value..
  ///  * *
  /// </summary>
  public sealed partial class ChsRoomByAttributeRequestDTO : pb::IMessage<ChsRoomByAttributeRequestDTO>
  {
    private static readonly pb::MessageParser<ChsRoomByAttributeRequestDTO> _parser = new pb::MessageParser<ChsRoomByAttributeRequestDTO>(() => new ChsRoomByAttributeRequestDTO());
    private pb::UnknownFieldSet _unknownFields;

    #region Fields
    /// <summary>
    /// Both fields are length-delimited strings: field 1 gives tag 10 and field 2 gives tag 18.
    /// </summary>
    public const int IndexNameFieldNumber = 1;
    private string indexName_ = "";

    public const int AttributeValueFieldNumber = 2;
    private string attributeValue_ = "";
    #endregion

    #region Properties
    public static pb::MessageParser<ChsRoomByAttributeRequestDTO> Parser { get { return _parser; } }

    public static pbr::MessageDescriptor Descriptor {
      get { return global::chats.ChsRoomByAttributeRequestDTOReflection.Descriptor.MessageTypes[0]; }
    }

    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }
    #endregion

    #region Constructors
    public ChsRoomByAttributeRequestDTO() {
    }

    /// <summary>
    /// Strings are shared as they are immutable; only the unknown-field set is cloned, so merges
    /// into the copy do not touch the original.
    /// </summary>
    public ChsRoomByAttributeRequestDTO(ChsRoomByAttributeRequestDTO other) : this() {
      indexName_ = other.indexName_;
      attributeValue_ = other.attributeValue_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    public ChsRoomByAttributeRequestDTO Clone() {
      return new ChsRoomByAttributeRequestDTO(this);
    }

    public string IndexName {
      get { return indexName_; }
      set {
        // Throws ArgumentNullException on null, so Length can be read without a null check
        // elsewhere.
        indexName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public string AttributeValue {
      get { return attributeValue_; }
      set {
        attributeValue_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    #endregion

    #region Methods
    public override bool Equals(object other) {
      return Equals(other as ChsRoomByAttributeRequestDTO);
    }

    public bool Equals(ChsRoomByAttributeRequestDTO other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // String inequality here is ordinal, so names that differ only in case make the messages
      // unequal.
      if (IndexName != other.IndexName) return false;
      if (AttributeValue != other.AttributeValue) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode() {
      int hash = 1;
      // Empty strings add nothing, so an empty request with no unknown fields hashes to 1.
      if (IndexName.Length != 0) hash ^= IndexName.GetHashCode();
      if (AttributeValue.Length != 0) hash ^= AttributeValue.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(pb::CodedOutputStream output) {
      // An empty IndexName is not written; the reader's default fills it back as empty.
      if (IndexName.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(IndexName);
      }
      if (AttributeValue.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(AttributeValue);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    public int CalculateSize() {
      int size = 0;
      if (IndexName.Length != 0) {
        // Size counts UTF-8 bytes, not characters: an AttributeValue of "é" takes 2 bytes, so it
        // adds 1 + (1 + 2) = 4.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(IndexName);
      }
      if (AttributeValue.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(AttributeValue);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    /// <summary>
    /// Non-empty values from other replace this message's values, so a merge cannot clear a field;
    /// a null other is ignored.
    /// </summary>
    public void MergeFrom(ChsRoomByAttributeRequestDTO other) {
      if (other == null) {
        return;
      }
      if (other.IndexName.Length != 0) {
        IndexName = other.IndexName;
      }
      if (other.AttributeValue.Length != 0) {
        AttributeValue = other.AttributeValue;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // The loop ends when ReadTag returns 0 at the end of input; a field read twice keeps its
      // last value.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Unknown tags are kept and are written again by WriteTo, so a read-then-write round
            // trip keeps them.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 10: {
            IndexName = input.ReadString();
            break;
          }
          case 18: {
            AttributeValue = input.ReadString();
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
