// Stand-in for SmartFox 2X client API: ConfigData (connection settings).
namespace Sfs2X.Util
{
    public class ConfigData
    {
        public string Host = "127.0.0.1";
        public int Port = 9933;
        public string UdpHost = "127.0.0.1";
        public int UdpPort = 9933;
        public string Zone = "";
    }
}
