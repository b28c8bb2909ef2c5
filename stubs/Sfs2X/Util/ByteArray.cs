// Stand-in for SmartFox 2X client API: ByteArray (a byte buffer carried in SFSObject/SFSArray).
namespace Sfs2X.Util
{
    public class ByteArray
    {
        private byte[] m_bytes;

        public ByteArray(byte[] buf)
        {
            m_bytes = buf ?? new byte[0];
        }

        public byte[] Bytes
        {
            get { return m_bytes; }
            set { m_bytes = value ?? new byte[0]; }
        }
    }
}
