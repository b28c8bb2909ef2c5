// Stand-in for Unity engine: Debug (log to stderr, raise Application.logMessageReceived).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        private static void Write(LogType type, string message)
        {
            string prefix = type == LogType.Log ? "" : "[" + type + "] ";
            Console.Error.WriteLine(prefix + message);
            Application.RaiseLog(message, "", type);
        }

        private static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        public static void Log(object message) { Write(LogType.Log, Text(message)); }
        public static void Log(object message, Object context) { Write(LogType.Log, Text(message)); }
        public static void LogWarning(object message) { Write(LogType.Warning, Text(message)); }
        public static void LogError(object message) { Write(LogType.Error, Text(message)); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }

        public static void LogException(Exception exception) { LogException(exception, null); }

        public static void LogException(Exception exception, Object context)
        {
            string text = exception == null ? "Null" : exception.GetType().FullName + ": " + exception.Message;
            Console.Error.WriteLine("[Exception] " + exception);
            Application.RaiseLog(text, exception != null ? exception.StackTrace ?? "" : "", LogType.Exception);
        }
    }
}
