// Stand-in for SmartFox 2X client API: SFSObject (typed key/value container, binary and JSON forms).
using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
    public class SFSObject : ISFSObject
    {
        private readonly Dictionary<string, SFSDataWrapper> m_data = new Dictionary<string, SFSDataWrapper>();

        public static SFSObject NewFromBinaryData(ByteArray ba)
        {
            return SFSCodec.DecodeObject(ba.Bytes);
        }

        public bool ContainsKey(string key)
        {
            return m_data.ContainsKey(key);
        }

        public string[] GetKeys()
        {
            return m_data.Keys.ToArray();
        }

        public int Size()
        {
            return m_data.Count;
        }

        public ByteArray ToBinary()
        {
            return new ByteArray(SFSCodec.Encode(this));
        }

        public string ToJson()
        {
            return SFSCodec.ToJson(this);
        }

        public SFSDataWrapper GetData(string key)
        {
            SFSDataWrapper w;
            m_data.TryGetValue(key, out w);
            return w;
        }

        private T Get<T>(string key)
        {
            return SFSCodec.As<T>(GetData(key));
        }

        public bool GetBool(string key) { return Get<bool>(key); }
        public byte GetByte(string key) { return Get<byte>(key); }
        public short GetShort(string key) { return Get<short>(key); }
        public int GetInt(string key) { return Get<int>(key); }
        public long GetLong(string key) { return Get<long>(key); }
        public float GetFloat(string key) { return Get<float>(key); }
        public string GetUtfString(string key) { return Get<string>(key); }
        public string GetText(string key) { return Get<string>(key); }
        public ByteArray GetByteArray(string key) { return Get<ByteArray>(key); }
        public int[] GetIntArray(string key) { return Get<int[]>(key); }
        public string[] GetUtfStringArray(string key) { return Get<string[]>(key); }
        public ISFSArray GetSFSArray(string key) { return Get<ISFSArray>(key); }
        public ISFSObject GetSFSObject(string key) { return Get<ISFSObject>(key); }

        public void Put(string key, SFSDataWrapper val)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            m_data[key] = val;
        }

        private void Put(string key, SFSDataType type, object val)
        {
            Put(key, new SFSDataWrapper(val == null ? SFSDataType.NULL : type, val));
        }

        public void PutBool(string key, bool val) { Put(key, SFSDataType.BOOL, val); }
        public void PutByte(string key, byte val) { Put(key, SFSDataType.BYTE, val); }
        public void PutShort(string key, short val) { Put(key, SFSDataType.SHORT, val); }
        public void PutInt(string key, int val) { Put(key, SFSDataType.INT, val); }
        public void PutLong(string key, long val) { Put(key, SFSDataType.LONG, val); }
        public void PutFloat(string key, float val) { Put(key, SFSDataType.FLOAT, val); }
        public void PutUtfString(string key, string val) { Put(key, SFSDataType.UTF_STRING, val); }
        public void PutText(string key, string val) { Put(key, SFSDataType.TEXT, val); }
        public void PutByteArray(string key, ByteArray val) { Put(key, SFSDataType.BYTE_ARRAY, val); }
        public void PutIntArray(string key, int[] val) { Put(key, SFSDataType.INT_ARRAY, val); }
        public void PutLongArray(string key, long[] val) { Put(key, SFSDataType.LONG_ARRAY, val); }
        public void PutUtfStringArray(string key, string[] val) { Put(key, SFSDataType.UTF_STRING_ARRAY, val); }
        public void PutSFSArray(string key, ISFSArray val) { Put(key, SFSDataType.SFS_ARRAY, val); }
        public void PutSFSObject(string key, ISFSObject val) { Put(key, SFSDataType.SFS_OBJECT, val); }

        public override string ToString()
        {
            return ToJson();
        }
    }
}
