// Stand-in for SmartFox 2X client API: SFSArray (typed list, binary and JSON forms).
using System.Collections.Generic;
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
    public class SFSArray : ISFSArray
    {
        private readonly List<SFSDataWrapper> m_data = new List<SFSDataWrapper>();

        public static SFSArray NewInstance()
        {
            return new SFSArray();
        }

        public int Size()
        {
            return m_data.Count;
        }

        public bool IsNull(int index)
        {
            return index < 0 || index >= m_data.Count || m_data[index].Type == (int)SFSDataType.NULL;
        }

        public void RemoveElementAt(int index)
        {
            m_data.RemoveAt(index);
        }

        public ByteArray ToBinary()
        {
            return new ByteArray(SFSCodec.Encode(this));
        }

        public string ToJson()
        {
            return SFSCodec.ToJson(this);
        }

        public string GetDump()
        {
            return ToJson();
        }

        public SFSDataWrapper GetWrappedElementAt(int index)
        {
            return index >= 0 && index < m_data.Count ? m_data[index] : null;
        }

        public void Add(SFSDataWrapper val)
        {
            m_data.Add(val);
        }

        private void Add(SFSDataType type, object val)
        {
            m_data.Add(new SFSDataWrapper(val == null ? SFSDataType.NULL : type, val));
        }

        public void AddNull() { Add(SFSDataType.NULL, null); }
        public void AddBool(bool val) { Add(SFSDataType.BOOL, val); }
        public void AddByte(byte val) { Add(SFSDataType.BYTE, val); }
        public void AddShort(short val) { Add(SFSDataType.SHORT, val); }
        public void AddInt(int val) { Add(SFSDataType.INT, val); }
        public void AddLong(long val) { Add(SFSDataType.LONG, val); }
        public void AddFloat(float val) { Add(SFSDataType.FLOAT, val); }
        public void AddDouble(double val) { Add(SFSDataType.DOUBLE, val); }
        public void AddUtfString(string val) { Add(SFSDataType.UTF_STRING, val); }
        public void AddText(string val) { Add(SFSDataType.TEXT, val); }
        public void AddByteArray(ByteArray val) { Add(SFSDataType.BYTE_ARRAY, val); }
        public void AddIntArray(int[] val) { Add(SFSDataType.INT_ARRAY, val); }
        public void AddLongArray(long[] val) { Add(SFSDataType.LONG_ARRAY, val); }
        public void AddUtfStringArray(string[] val) { Add(SFSDataType.UTF_STRING_ARRAY, val); }
        public void AddSFSArray(ISFSArray val) { Add(SFSDataType.SFS_ARRAY, val); }
        public void AddSFSObject(ISFSObject val) { Add(SFSDataType.SFS_OBJECT, val); }

        private T Get<T>(int index)
        {
            return SFSCodec.As<T>(GetWrappedElementAt(index));
        }

        public bool GetBool(int index) { return Get<bool>(index); }
        public byte GetByte(int index) { return Get<byte>(index); }
        public short GetShort(int index) { return Get<short>(index); }
        public int GetInt(int index) { return Get<int>(index); }
        public long GetLong(int index) { return Get<long>(index); }
        public float GetFloat(int index) { return Get<float>(index); }
        public double GetDouble(int index) { return Get<double>(index); }
        public string GetUtfString(int index) { return Get<string>(index); }
        public string GetText(int index) { return Get<string>(index); }
        public ByteArray GetByteArray(int index) { return Get<ByteArray>(index); }
        public int[] GetIntArray(int index) { return Get<int[]>(index); }
        public long[] GetLongArray(int index) { return Get<long[]>(index); }
        public string[] GetUtfStringArray(int index) { return Get<string[]>(index); }
        public ISFSArray GetSFSArray(int index) { return Get<ISFSArray>(index); }
        public ISFSObject GetSFSObject(int index) { return Get<ISFSObject>(index); }

        public override string ToString()
        {
            return ToJson();
        }
    }
}
