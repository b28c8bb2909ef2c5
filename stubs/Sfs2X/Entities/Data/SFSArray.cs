// Stand-in for SmartFox 2X client API: SFSArray (typed list, binary and JSON forms).
using System.Collections.Generic;
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
    public class SFSArray : ISFSArray
    {
        private readonly List<SFSDataWrapper> m_data = new List<SFSDataWrapper>();

        public int Size()
        {
            return m_data.Count;
        }

        public bool IsNull(int index)
        {
            return index < 0 || index >= m_data.Count || m_data[index].Type == (int)SFSDataType.NULL;
        }

        public string ToJson()
        {
            return SFSCodec.ToJson(this);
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
        public void AddByte(byte val) { Add(SFSDataType.BYTE, val); }
        public void AddInt(int val) { Add(SFSDataType.INT, val); }
        public void AddFloat(float val) { Add(SFSDataType.FLOAT, val); }
        public void AddUtfString(string val) { Add(SFSDataType.UTF_STRING, val); }
        public void AddByteArray(ByteArray val) { Add(SFSDataType.BYTE_ARRAY, val); }
        public void AddSFSArray(ISFSArray val) { Add(SFSDataType.SFS_ARRAY, val); }
        public void AddSFSObject(ISFSObject val) { Add(SFSDataType.SFS_OBJECT, val); }

        private T Get<T>(int index)
        {
            return SFSCodec.As<T>(GetWrappedElementAt(index));
        }

        public bool GetBool(int index) { return Get<bool>(index); }
        public byte GetByte(int index) { return Get<byte>(index); }
        public int GetInt(int index) { return Get<int>(index); }
        public float GetFloat(int index) { return Get<float>(index); }
        public string GetUtfString(int index) { return Get<string>(index); }
        public ByteArray GetByteArray(int index) { return Get<ByteArray>(index); }
        public ISFSArray GetSFSArray(int index) { return Get<ISFSArray>(index); }
        public ISFSObject GetSFSObject(int index) { return Get<ISFSObject>(index); }

        public override string ToString()
        {
            return ToJson();
        }
    }
}
