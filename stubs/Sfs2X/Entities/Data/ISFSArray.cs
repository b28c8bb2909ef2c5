// Stand-in for SmartFox 2X client API: ISFSArray (typed list sent over the wire).
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
    public interface ISFSArray
    {
        int Size();
        bool IsNull(int index);
        void RemoveElementAt(int index);
        ByteArray ToBinary();
        string ToJson();
        string GetDump();
        SFSDataWrapper GetWrappedElementAt(int index);

        void AddNull();
        void AddBool(bool val);
        void AddByte(byte val);
        void AddShort(short val);
        void AddInt(int val);
        void AddLong(long val);
        void AddFloat(float val);
        void AddDouble(double val);
        void AddUtfString(string val);
        void AddText(string val);
        void AddByteArray(ByteArray val);
        void AddIntArray(int[] val);
        void AddLongArray(long[] val);
        void AddUtfStringArray(string[] val);
        void AddSFSArray(ISFSArray val);
        void AddSFSObject(ISFSObject val);
        void Add(SFSDataWrapper val);

        bool GetBool(int index);
        byte GetByte(int index);
        short GetShort(int index);
        int GetInt(int index);
        long GetLong(int index);
        float GetFloat(int index);
        double GetDouble(int index);
        string GetUtfString(int index);
        string GetText(int index);
        ByteArray GetByteArray(int index);
        int[] GetIntArray(int index);
        long[] GetLongArray(int index);
        string[] GetUtfStringArray(int index);
        ISFSArray GetSFSArray(int index);
        ISFSObject GetSFSObject(int index);
    }
}
