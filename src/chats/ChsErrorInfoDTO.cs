#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace chats {

  /// <summary>Holder for reflection information generated from ChsErrorInfoDTO.proto</summary>
  public static partial class ChsErrorInfoDTOReflection {

    #region Descriptor
    /// <summary>File descriptor for ChsErrorInfoDTO.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    static ChsErrorInfoDTOReflection() {
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChVDaHNFcnJvckluZm9EVE8ucHJvdG8aE0Noc0Vycm9yVHlwZXMucHJvdG8i",
            "RQoPQ2hzRXJyb3JJbmZvRFRPEiEKCWVycm9yVHlwZRgBIAEoDjIOLkNoc0Vy",
            "cm9yVHlwZXMSDwoHbWVzc2FnZRgCIAEoCUI1CitjYXJ4LnJ0YS5jaGF0c2Vy",
            "dmVyLm1vZGVsLmRlc2NyaXB0aW9uLnByb3RvqgIFY2hhdHNiBnByb3RvMw=="));
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::chats.ChsErrorTypesReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::chats.ChsErrorInfoDTO), global::chats.ChsErrorInfoDTO.Parser, new[]{ "ErrorType", "Message" }, null, null, null)
          }));
    }
    #endregion

  }
  #region Messages
  /// <summary>
  ///  entity. Content of an ERROR answer: what went wrong.
  ///  * *
  /// </summary>
  public sealed partial class ChsErrorInfoDTO : pb::IMessage<ChsErrorInfoDTO> {
    private static readonly pb::MessageParser<ChsErrorInfoDTO> _parser = new pb::MessageParser<ChsErrorInfoDTO>(() => new ChsErrorInfoDTO());
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<ChsErrorInfoDTO> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      get { return global::chats.ChsErrorInfoDTOReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ChsErrorInfoDTO() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ChsErrorInfoDTO(ChsErrorInfoDTO other) : this() {
      errorType_ = other.errorType_;
      message_ = other.message_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ChsErrorInfoDTO Clone() {
      return new ChsErrorInfoDTO(this);
    }

    /// <summary>Field number for the "errorType" field.</summary>
    public const int ErrorTypeFieldNumber = 1;
    private global::chats.ChsErrorTypes errorType_ = global::chats.ChsErrorTypes.UNKNOWN_ERROR_TYPE;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::chats.ChsErrorTypes ErrorType {
      get { return errorType_; }
      set {
        errorType_ = value;
      }
    }

    /// <summary>Field number for the "message" field.</summary>
    public const int MessageFieldNumber = 2;
    private string message_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string Message {
      get { return message_; }
      set {
        message_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as ChsErrorInfoDTO);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(ChsErrorInfoDTO other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (ErrorType != other.ErrorType) return false;
      if (Message != other.Message) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      if (ErrorType != global::chats.ChsErrorTypes.UNKNOWN_ERROR_TYPE) hash ^= ErrorType.GetHashCode();
      if (Message.Length != 0) hash ^= Message.GetHashCode();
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
      if (ErrorType != global::chats.ChsErrorTypes.UNKNOWN_ERROR_TYPE) {
        output.WriteRawTag(8);
        output.WriteEnum((int) ErrorType);
      }
      if (Message.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(Message);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      if (ErrorType != global::chats.ChsErrorTypes.UNKNOWN_ERROR_TYPE) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) ErrorType);
      }
      if (Message.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Message);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(ChsErrorInfoDTO other) {
      if (other == null) {
        return;
      }
      if (other.ErrorType != global::chats.ChsErrorTypes.UNKNOWN_ERROR_TYPE) {
        ErrorType = other.ErrorType;
      }
      if (other.Message.Length != 0) {
        Message = other.Message;
      }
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
          case 8: {
            ErrorType = (global::chats.ChsErrorTypes) input.ReadEnum();
            break;
          }
          case 18: {
            Message = input.ReadString();
            break;
          }
        }
      }
    }

  }

  #endregion

}

#endregion Designer generated code
