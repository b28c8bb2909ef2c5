// Stand-in for SmartFox 2X client API: ISFSObject (typed key/value container sent over the wire).
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
    public interface ISFSObject
    {
        bool ContainsKey(string key);
        string[] GetKeys();
        int Size();
        ByteArray ToBinary();
        string ToJson();
        SFSDataWrapper GetData(string key);

        bool GetBool(string key);
        byte GetByte(string key);
        short GetShort(string key);
        int GetInt(string key);
        long GetLong(string key);
        float GetFloat(string key);
        string GetUtfString(string key);
        string GetText(string key);
        ByteArray GetByteArray(string key);
        int[] GetIntArray(string key);
        string[] GetUtfStringArray(string key);
        ISFSArray GetSFSArray(string key);
        ISFSObject GetSFSObject(string key);

        void PutBool(string key, bool val);
        void PutByte(string key, byte val);
        void PutInt(string key, int val);
        void PutLong(string key, long val);
        void PutFloat(string key, float val);
        void PutUtfString(string key, string val);
        void PutText(string key, string val);
        void PutByteArray(string key, ByteArray val);
        void PutIntArray(string key, int[] val);
        void PutLongArray(string key, long[] val);
        void PutSFSArray(string key, ISFSArray val);
        void PutSFSObject(string key, ISFSObject val);
    }
}
