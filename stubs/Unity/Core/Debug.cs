// Stand-in for UnityEngine.Debug and UnityEngine.Logger: log lines to standard output (engine stand-in, not Unity).
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        private static readonly object gate = new object();

        public static Logger unityLogger { get; } = new Logger();

        /// <summary>Stand-in only: every line written, with its level, for tests.</summary>
        public static event Action<LogType, string> LogWritten;

        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);

        public static void Assert(bool condition, object message = null)
        {
            if (!condition)
            {
                Write(LogType.Assert, message ?? "Assertion failed");
            }
        }

        private static string Stack(Exception e)
        {
            string result = "";
            foreach (string line in (e.StackTrace ?? "").Split('\n'))
            {
                if (line.Trim().Length > 0 && !line.Contains(" System.Reflection.") && !line.Contains(" InvokeStub_") && !line.Contains(" UnityEngine.Lifecycle.") && !line.Contains(" UnityEngine.MainThreadContext."))
                {
                    result += Environment.NewLine + line.TrimEnd('\r');
                }
            }
            return result;
        }

        internal static void Write(LogType type, object message)
        {
            if (!unityLogger.logEnabled)
            {
                return;
            }
            string level = type == LogType.Log ? "Info" : type.ToString();
            string text = message is Exception e ? e.GetType().FullName + ": " + e.Message + Stack(e) : message?.ToString() ?? "Null";
            lock (gate)
            {
                Console.Out.WriteLine("[" + level + "] " + text);
                Console.Out.Flush();
            }
            LogWritten?.Invoke(type, text);
        }
    }

    /// <summary>Unity's logger object behind Debug (only what is named).</summary>
    public class Logger
    {
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;

        public void Log(object message) => Debug.Write(LogType.Log, message);
        public void Log(LogType logType, object message) => Debug.Write(logType, message);
        public void LogWarning(string tag, object message) => Debug.Write(LogType.Warning, tag + ": " + message);
        public void LogError(string tag, object message) => Debug.Write(LogType.Error, tag + ": " + message);
        public void LogException(Exception exception) => Debug.Write(LogType.Exception, exception);
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception inner) : base(message, inner) { }
    }
}
