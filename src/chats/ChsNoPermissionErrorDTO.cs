/*
 * Builds the file descriptor for a permission-denied message and implements that message, which
 * carries a temporary flag, a 64-bit DeniedUntil value and a ChsUserPermissionsChat enum. The
 * reflection class's static constructor creates the descriptor from embedded bytes, with
 * ChsUserPermissionsChatReflection's descriptor as its only dependency. The message's Descriptor
 * reads the first message type from that descriptor. All three fields are written as varints, and
 * false, zero and the zero enum value are left out. MergeFrom(CodedInputStream) decodes the fields
 * again and keeps unrecognised ones.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace chats {

  /// <summary>Holder for reflection information generated from ChsNoPermissionErrorDTO.proto</summary>
  public static partial class ChsNoPermissionErrorDTOReflection {
    #region Descriptor
    /// <summary>
    /// Assigned once by the static constructor, which runs before Descriptor is first read.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }

    static ChsNoPermissionErrorDTOReflection() {
      // Base64 text holding the serialized file descriptor; it is decoded and passed to
      // FromGeneratedCode unchanged.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Ch1DaHNOb1Blcm1pc3Npb25FcnJvckRUTy5wcm90bxocQ2hzVXNlclBlcm1p",
            "c3Npb25zQ2hhdC5wcm90byJvChdDaHNOb1Blcm1pc3Npb25FcnJvckRUTxIS",
            "Cgppc1RlbXBvcmFsGAEgASgIEhMKC2RlbmllZFVudGlsGAIgASgDEisKCnBl",
            "cm1pc3Npb24YAyABKA4yFy5DaHNVc2VyUGVybWlzc2lvbnNDaGF0QjUKK2Nh",
            "cngucnRhLmNoYXRzZXJ2ZXIubW9kZWwuZGVzY3JpcHRpb24ucHJvdG+qAgVj",
            "aGF0c2IGcHJvdG8z"));
      // Reading the dependency's Descriptor here forces its static constructor to run first; the
      // names array lists the properties in the same order as the fields in the descriptor.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::chats.ChsUserPermissionsChatReflection.Descriptor },
          new pbr::GeneratedClrTypeInfo(null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::chats.ChsNoPermissionErrorDTO), global::chats.ChsNoPermissionErrorDTO.Parser, new[] { "IsTemporal", "DeniedUntil", "Permission" }, null, null, null)
          }));
    }
    #endregion
  }
  #region Messages
  /// <summary>
  ///  entity. When the user does not hav permissions for any command was created this DTO.
  ///  * *
  /// </summary>
  public sealed partial class ChsNoPermissionErrorDTO : pb::IMessage<ChsNoPermissionErrorDTO>
  {
    private static readonly pb::MessageParser<ChsNoPermissionErrorDTO> _parser = new pb::MessageParser<ChsNoPermissionErrorDTO>(() => new ChsNoPermissionErrorDTO());
    private pb::UnknownFieldSet _unknownFields;

    #region Fields
    /// <summary>
    /// Varint fields: field numbers 1, 2 and 3 with wire type 0 give the tags 8, 16 and 24 used
    /// below.
    /// </summary>
    public const int IsTemporalFieldNumber = 1;
    private bool isTemporal_;

    public const int DeniedUntilFieldNumber = 2;
    private long deniedUntil_;

    public const int PermissionFieldNumber = 3;
    /// <summary>
    /// Starts at enum value 0, which WriteTo, CalculateSize, MergeFrom and GetHashCode all treat as
    /// unset.
    /// </summary>
    private global::chats.ChsUserPermissionsChat permission_;
    #endregion

    #region Properties
    public static pb::MessageParser<ChsNoPermissionErrorDTO> Parser { get { return _parser; } }

    public static pbr::MessageDescriptor Descriptor {
      get { return global::chats.ChsNoPermissionErrorDTOReflection.Descriptor.MessageTypes[0]; }
    }

    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }
    #endregion

    #region Constructors
    public ChsNoPermissionErrorDTO() {
    }

    public ChsNoPermissionErrorDTO(ChsNoPermissionErrorDTO other) : this() {
      isTemporal_ = other.isTemporal_;
      deniedUntil_ = other.deniedUntil_;
      // All three fields are value types, so the copy is independent apart from the unknown-field
      // set, which is cloned.
      permission_ = other.permission_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    public ChsNoPermissionErrorDTO Clone() {
      return new ChsNoPermissionErrorDTO(this);
    }

    public bool IsTemporal {
      get { return isTemporal_; }
      set {
        isTemporal_ = value;
      }
    }

    public long DeniedUntil {
      get { return deniedUntil_; }
      set {
        deniedUntil_ = value;
      }
    }

    public global::chats.ChsUserPermissionsChat Permission {
      get { return permission_; }
      set {
        permission_ = value;
      }
    }
    #endregion

    #region Methods
    public override bool Equals(object other) {
      return Equals(other as ChsNoPermissionErrorDTO);
    }

    public bool Equals(ChsNoPermissionErrorDTO other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (IsTemporal != other.IsTemporal) return false;
      if (DeniedUntil != other.DeniedUntil) return false;
      if (Permission != other.Permission) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode() {
      int hash = 1;
      // Only non-default values feed the hash, so a fresh message with no unknown fields hashes to
      // 1.
      if (IsTemporal != false) hash ^= IsTemporal.GetHashCode();
      if (DeniedUntil != 0L) hash ^= DeniedUntil.GetHashCode();
      if (Permission != 0) hash ^= Permission.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(pb::CodedOutputStream output) {
      // Fields are written in ascending field-number order, and unknown fields are written last.
      if (IsTemporal != false) {
        output.WriteRawTag(8);
        output.WriteBool(IsTemporal);
      }
      if (DeniedUntil != 0L) {
        output.WriteRawTag(16);
        output.WriteInt64(DeniedUntil);
      }
      if (Permission != 0) {
        output.WriteRawTag(24);
        output.WriteEnum((int) Permission);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    public int CalculateSize() {
      int size = 0;
      if (IsTemporal != false) {
        // A bool is one tag byte plus one varint byte, so a true IsTemporal adds 2.
        size += 1 + 1;
      }
      if (DeniedUntil != 0L) {
        // ComputeInt64Size returns the varint length: 300 needs 2 bytes, giving 3 with the tag,
        // and any negative value needs 10.
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(DeniedUntil);
      }
      if (Permission != 0) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Permission);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    public void MergeFrom(ChsNoPermissionErrorDTO other) {
      if (other == null) {
        return;
      }
      // Other's value is taken only when it is not the default, so a merge cannot turn true back
      // into false or a set DeniedUntil back into 0.
      if (other.IsTemporal != false) {
        IsTemporal = other.IsTemporal;
      }
      if (other.DeniedUntil != 0L) {
        DeniedUntil = other.DeniedUntil;
      }
      if (other.Permission != 0) {
        Permission = other.Permission;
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
            IsTemporal = input.ReadBool();
            break;
          }
          case 16: {
            DeniedUntil = input.ReadInt64();
            break;
          }
          case 24: {
            // Assigns the field directly; any integer read is cast to the enum, so numbers outside
            // the declared members are kept and not rejected.
            permission_ = (global::chats.ChsUserPermissionsChat) input.ReadEnum();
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
