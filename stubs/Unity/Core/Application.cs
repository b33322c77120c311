// Stand-in for UnityEngine.Application, SystemInfo and Screen: desktop values the host and tests may set (engine stand-in, not Unity).
using System;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>Set by the host and tests.</summary>
        public static string persistentDataPath { get; set; }

        /// <summary>Set by the host and tests.</summary>
        public static string version { get; set; }

        public static bool isMobilePlatform => false;
        public static bool isEditor => false;

        public static event Action quitting;

        /// <summary>Logs the URL; nothing is opened.</summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        internal static void RaiseQuitting() => Lifecycle.Raise(quitting);
    }

    public enum DeviceType
    {
        Handheld,
        Desktop
    }

    public static class SystemInfo
    {
        public static DeviceType deviceType => DeviceType.Desktop;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        /// <summary>Settable by the host and tests.</summary>
        public static int width { get; set; } = 1920;

        /// <summary>Settable by the host and tests.</summary>
        public static int height { get; set; } = 1080;

        public static Rect safeArea => new Rect(0, 0, width, height);
        public static int sleepTimeout { get; set; }
    }
}
