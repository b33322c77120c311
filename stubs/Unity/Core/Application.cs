// Stand-in for UnityEngine.Application, SystemInfo and Screen: desktop values the host and tests may set (engine stand-in, not Unity).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public static class Application
    {
        private static string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GameClient");

        /// <summary>Settable by the host and tests; created when read.</summary>
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            set => dataPath = value;
        }

        public static string temporaryCachePath => Path.GetTempPath();

        /// <summary>Settable by the host and tests.</summary>
        public static string version { get; set; } = "1.0.0";

        public static string productName { get; set; } = "Game";
        public static string companyName { get; set; } = "Company";
        public static string unityVersion => "6000.0.0f1";

        public static RuntimePlatform platform => RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
            : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        public static bool isMobilePlatform => false;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static bool runInBackground { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;

        public static event Action quitting;

        /// <summary>Logs the URL; nothing is opened.</summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        /// <summary>Asks the host to end its loop (EngineHost.QuitRequested).</summary>
        public static void Quit() => EngineHost.QuitRequested = true;

        public static void Quit(int exitCode) => Quit();

        internal static void RaiseQuitting() => Lifecycle.Raise(quitting);
    }

    public enum DeviceType
    {
        Unknown,
        Handheld,
        Console,
        Desktop
    }

    public static class SystemInfo
    {
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static string deviceModel => "PC";
        public static string deviceName => Environment.MachineName;
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        Landscape = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        /// <summary>Settable by the host and tests.</summary>
        public static int width { get; set; } = 1920;

        /// <summary>Settable by the host and tests.</summary>
        public static int height { get; set; } = 1080;

        public static float dpi { get; set; } = 96f;
        public static Rect safeArea => new Rect(0, 0, width, height);
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static bool fullScreen { get; set; }

        public static void SetResolution(int w, int h, bool fullscreen)
        {
            width = w;
            height = h;
            fullScreen = fullscreen;
        }
    }
}
