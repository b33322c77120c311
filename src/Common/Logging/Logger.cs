namespace Common.Logging
{
    /// <summary>
    /// Static game log: writes "[tag] message" to the Unity console at the matching level.
    /// </summary>
    public static class Logger
    {
        public static void Debug(string message, string tag) => UnityEngine.Debug.Log(Format(message, tag));

        public static void Info(string message, string tag) => UnityEngine.Debug.Log(Format(message, tag));

        public static void Warning(string message, string tag) => UnityEngine.Debug.LogWarning(Format(message, tag));

        public static void Error(string message, string tag) => UnityEngine.Debug.LogError(Format(message, tag));

        private static string Format(string message, string tag) => $"[{tag}] {message}";
    }
}
