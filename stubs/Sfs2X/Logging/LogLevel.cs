// Stand-in for SmartFox 2X client API: log levels of SmartFox.AddLogListener.
namespace Sfs2X.Logging
{
    public enum LogLevel
    {
        WARN = 300,
        ERROR = 400
    }
}
