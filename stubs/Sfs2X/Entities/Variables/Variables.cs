// Stand-in for SmartFox 2X client API: user and room variables (typed name/value pairs kept by the server).
using System;
using Sfs2X.Entities.Data;

namespace Sfs2X.Entities.Variables
{
    public enum VariableType
    {
        NULL = 0,
        BOOL = 1,
        INT = 2,
        DOUBLE = 3,
        STRING = 4,
        OBJECT = 5,
        ARRAY = 6
    }

    public interface Variable
    {
        string Name { get; }
        object Value { get; }
        bool GetBoolValue();
        int GetIntValue();
        string GetStringValue();
        bool IsNull();
        ISFSArray ToSFSArray();
    }

    public interface UserVariable : Variable
    {
    }

    public interface RoomVariable : Variable
    {
    }

    public abstract class BaseVariable : Variable
    {
        public string Name { get; protected set; }
        public VariableType Type { get; protected set; }
        public object Value { get; protected set; }

        protected BaseVariable(string name, object val, int type)
        {
            Name = name;
            if (type > -1)
            {
                Value = val;
                Type = val == null ? VariableType.NULL : (VariableType)type;
            }
            else
            {
                SetValue(val);
            }
        }

        // Numbers narrower than int travel as INT, float as DOUBLE (the SFS variable types).
        private void SetValue(object val)
        {
            Value = val;
            if (val == null)
                Type = VariableType.NULL;
            else if (val is bool)
                Type = VariableType.BOOL;
            else if (val is int || val is short || val is byte || val is sbyte || val is ushort)
            {
                Type = VariableType.INT;
                Value = Convert.ToInt32(val);
            }
            else if (val is double || val is float)
            {
                Type = VariableType.DOUBLE;
                Value = Convert.ToDouble(val);
            }
            else if (val is string)
                Type = VariableType.STRING;
            else if (val is ISFSObject)
                Type = VariableType.OBJECT;
            else if (val is ISFSArray)
                Type = VariableType.ARRAY;
            else
                throw new ArgumentException("Unsupported variable type: " + val.GetType().Name);
        }

        public bool GetBoolValue() { return Value != null && Convert.ToBoolean(Value); }
        public int GetIntValue() { return Value == null ? 0 : Convert.ToInt32(Value); }
        public string GetStringValue() { return Value == null ? null : Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture); }
        public bool IsNull() { return Type == VariableType.NULL; }

        // Wire form: [name, type, value].
        public ISFSArray ToSFSArray()
        {
            var arr = new SFSArray();
            arr.AddUtfString(Name);
            arr.AddByte((byte)Type);
            arr.Add(new SFSDataWrapper(WireType(Type), Value));
            return arr;
        }

        internal static SFSDataType WireType(VariableType type)
        {
            switch (type)
            {
                case VariableType.BOOL: return SFSDataType.BOOL;
                case VariableType.INT: return SFSDataType.INT;
                case VariableType.DOUBLE: return SFSDataType.DOUBLE;
                case VariableType.STRING: return SFSDataType.UTF_STRING;
                case VariableType.OBJECT: return SFSDataType.SFS_OBJECT;
                case VariableType.ARRAY: return SFSDataType.SFS_ARRAY;
                default: return SFSDataType.NULL;
            }
        }

        public override string ToString()
        {
            return "[Var: " + Name + ", type: " + Type + ", value: " + Value + "]";
        }
    }

    public class SFSUserVariable : BaseVariable, UserVariable
    {
        public bool IsPrivate { get; set; }

        public SFSUserVariable(string name, object val, int type = -1) : base(name, val, type)
        {
        }

        public static UserVariable FromSFSArray(ISFSArray sfsa)
        {
            return new SFSUserVariable(sfsa.GetUtfString(0), sfsa.GetWrappedElementAt(2).Data, sfsa.GetByte(1));
        }
    }

    public class SFSRoomVariable : BaseVariable, RoomVariable
    {
        public bool IsPrivate { get; set; }

        public SFSRoomVariable(string name, object val, int type = -1) : base(name, val, type)
        {
        }

        public static RoomVariable FromSFSArray(ISFSArray sfsa)
        {
            return new SFSRoomVariable(sfsa.GetUtfString(0), sfsa.GetWrappedElementAt(2).Data, sfsa.GetByte(1));
        }
    }
}
