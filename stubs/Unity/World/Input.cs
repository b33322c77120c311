// Stand-in for UnityEngine.Input, KeyCode and the host-set keyboard/pointer state (engine stand-in, not Unity).
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        RightShift = 303, LeftShift = 304,
        Mouse0 = 323, Mouse1, Mouse2
    }

    /// <summary>
    /// Keyboard and pointer state the host sets (stand-in only). Key names: a..z, 0..9, escape, tab, space,
    /// enter, shift, up, down, left, right; mouse buttons are "mouse0", "mouse1".
    /// A press takes effect at the start of the next frame.
    /// </summary>
    public static class InputState
    {
        private class KeyState
        {
            public bool held;
            public int downFrame = -1, upFrame = -1;
            public float releaseTime;
        }

        private static readonly Dictionary<string, KeyState> keys = new Dictionary<string, KeyState>();
        private static readonly List<(string key, float seconds)> pending = new List<(string, float)>();
        private static readonly object sync = new object();
        private static int frame;
        private static bool frameOpen;

        /// <summary>Mouse position in screen pixels.</summary>
        public static Vector2 MousePosition { get; private set; }

        /// <summary>Key down for one frame, released on the next.</summary>
        public static void Press(string key) => Hold(key, 0f);

        /// <summary>Key down from the next frame until <paramref name="seconds"/> of game time have passed.</summary>
        public static void Hold(string key, float seconds)
        {
            lock (sync) pending.Add((key.Trim().ToLowerInvariant(), seconds));
        }

        public static void SetMouse(float x, float y) => MousePosition = new Vector2(x, y);

        /// <summary>Left mouse button down for one frame.</summary>
        public static void MouseClick() => Press("mouse0");

        internal static bool IsHeld(string key)
        {
            lock (sync) return key != null && keys.TryGetValue(key, out var s) && s.held;
        }

        internal static bool WasPressed(string key)
        {
            lock (sync) return frameOpen && key != null && keys.TryGetValue(key, out var s) && s.downFrame == frame;
        }

        internal static bool WasReleased(string key)
        {
            lock (sync) return frameOpen && key != null && keys.TryGetValue(key, out var s) && s.upFrame == frame;
        }

#pragma warning disable CA2255 // the stand-in hooks itself into EngineHost when loaded
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Hook()
        {
            EngineHost.FrameStarting += OnFrameStarting;
            EngineHost.FrameEnded += () => { lock (sync) frameOpen = false; };
        }

        private static void OnFrameStarting()
        {
            lock (sync)
            {
                frame++;
                frameOpen = true;
                float now = Time.time;
                foreach (var s in keys.Values)
                {
                    if (s.held && frame > s.downFrame && now >= s.releaseTime)
                    {
                        s.held = false;
                        s.upFrame = frame;
                    }
                }
                foreach (var (key, seconds) in pending)
                {
                    if (!keys.TryGetValue(key, out var s)) keys[key] = s = new KeyState();
                    s.held = true;
                    s.downFrame = frame;
                    s.releaseTime = now + seconds;
                }
                pending.Clear();
            }
            InputSystem.InputAction.UpdateAll();
        }

        internal static string KeyName(KeyCode code)
        {
            if (code >= KeyCode.A && code <= KeyCode.Z) return ((char)code).ToString();
            if (code >= KeyCode.Alpha0 && code <= KeyCode.Alpha9) return ((char)('0' + (code - KeyCode.Alpha0))).ToString();
            switch (code)
            {
                case KeyCode.Escape: return "escape";
                case KeyCode.Tab: return "tab";
                case KeyCode.Space: return "space";
                case KeyCode.Return: return "enter";
                case KeyCode.Backspace: return "backspace";
                case KeyCode.LeftShift: return "shift";
                case KeyCode.RightShift: return "rightshift";
                case KeyCode.UpArrow: return "up";
                case KeyCode.DownArrow: return "down";
                case KeyCode.LeftArrow: return "left";
                case KeyCode.RightArrow: return "right";
                case KeyCode.Mouse0: return "mouse0";
                case KeyCode.Mouse1: return "mouse1";
                case KeyCode.Mouse2: return "mouse2";
                default: return code.ToString().ToLowerInvariant();
            }
        }
    }

    /// <summary>Legacy input manager, read from <see cref="InputState"/>.</summary>
    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => InputState.WasPressed(InputState.KeyName(key));
        public static bool GetKey(KeyCode key) => InputState.IsHeld(InputState.KeyName(key));
        public static bool GetKeyUp(KeyCode key) => InputState.WasReleased(InputState.KeyName(key));
        public static bool GetMouseButtonDown(int button) => InputState.WasPressed("mouse" + button);
        public static bool GetMouseButton(int button) => InputState.IsHeld("mouse" + button);
        public static bool GetMouseButtonUp(int button) => InputState.WasReleased("mouse" + button);
        public static Vector3 mousePosition => InputState.MousePosition;
    }
}
