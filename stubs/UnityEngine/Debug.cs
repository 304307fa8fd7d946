// Stand-in for the Unity engine (UnityEngine): Debug, which prints to stdout and raises Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static readonly object gate = new object();

        internal static void Write(LogType type, string msg, string stack)
        {
            lock (gate)
            {
                string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ";
                Console.WriteLine(prefix + msg + (type == LogType.Exception ? Environment.NewLine + stack : ""));
            }
            Application.Raise(msg, stack, type);
        }

        /// <summary>
        /// With no arguments the format string is returned untouched, so "{{" stays doubled and
        /// "{0}" is printed as written, whereas Unity's LogFormat always passes the format through
        /// string.Format.
        /// </summary>
        static string F(string format, object[] args) { return args == null || args.Length == 0 ? format : string.Format(format, args); }

        public static void Log(object message) { Write(LogType.Log, message?.ToString() ?? "Null", ""); }
        public static void LogFormat(string format, params object[] args) { Log(F(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, message?.ToString() ?? "Null", ""); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(F(format, args)); }
        public static void LogError(object message) { Write(LogType.Error, message?.ToString() ?? "Null", ""); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(F(format, args)); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? ""); }
    }
}
