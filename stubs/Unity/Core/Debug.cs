// Stand-in for UnityEngine.Debug: log lines with their level to standard output (engine stand-in, not Unity).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write("Info", message);
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
        public static void LogException(Exception exception) => Write("Exception", exception);

        private static void Write(string level, object message) => Console.WriteLine("[" + level + "] " + (message ?? "Null"));
    }
}
