// Stand-in for SmartFox 2X client API: ISFSArray (typed list sent over the wire).
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
    public interface ISFSArray
    {
        int Size();
        bool IsNull(int index);
        SFSDataWrapper GetWrappedElementAt(int index);

        void AddSFSObject(ISFSObject val);

        bool GetBool(int index);
        byte GetByte(int index);
        int GetInt(int index);
        float GetFloat(int index);
        string GetUtfString(int index);
        ByteArray GetByteArray(int index);
        ISFSArray GetSFSArray(int index);
        ISFSObject GetSFSObject(int index);
    }
}
