// Stand-in for UnityEngine.Input, KeyCode and the host-set keyboard/pointer state (engine stand-in, not Unity).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        A, B, D, E, Q, S, W, Tab, Escape, LeftShift, RightShift, UpArrow, DownArrow, LeftArrow, RightArrow
    }

    /// <summary>
    /// Keyboard and pointer state the host sets (stand-in only). Key names: a..z, escape, tab, shift,
    /// rightshift, up, down, left, right; the left mouse button is "mouse0".
    /// A press takes effect at the start of the next frame.
    /// </summary>
    public static class InputState
    {
        private class KeyState
        {
            public int downFrame;
            public float releaseTime;
        }

        /// <summary>The keys held now.</summary>
        private static readonly Dictionary<string, KeyState> held = new Dictionary<string, KeyState>();
        private static readonly List<(string key, float seconds)> pending = new List<(string, float)>();

        /// <summary>Mouse position in screen pixels.</summary>
        internal static Vector2 MousePosition { get; private set; }

        /// <summary>Key down for one frame, released on the next.</summary>
        public static void Press(string key) => Hold(key, 0f);

        /// <summary>Key down from the next frame until <paramref name="seconds"/> of game time have passed.</summary>
        public static void Hold(string key, float seconds) => pending.Add((key.Trim().ToLowerInvariant(), seconds));

        public static void SetMouse(float x, float y) => MousePosition = new Vector2(x, y);

        /// <summary>Left mouse button down for one frame.</summary>
        public static void MouseClick() => Press("mouse0");

        internal static bool IsHeld(string key) => held.ContainsKey(key);

        internal static bool WasPressed(string key) => held.TryGetValue(key, out var s) && s.downFrame == Time.frameCount;

        internal static void Reset()
        {
            held.Clear();
            pending.Clear();
        }

        /// <summary>At the start of each frame: releases keys whose time is up, presses the pending ones, updates the actions.</summary>
        internal static void BeginFrame()
        {
            foreach (var (key, s) in new List<KeyValuePair<string, KeyState>>(held))
            {
                if (Time.frameCount > s.downFrame && Time.time >= s.releaseTime)
                {
                    held.Remove(key);
                }
            }
            foreach (var (key, seconds) in pending)
            {
                held[key] = new KeyState { downFrame = Time.frameCount, releaseTime = Time.time + seconds };
            }
            pending.Clear();
            InputSystem.InputAction.UpdateAll();
        }

        internal static string KeyName(KeyCode code) => code switch
        {
            KeyCode.LeftShift => "shift",
            KeyCode.UpArrow => "up",
            KeyCode.DownArrow => "down",
            KeyCode.LeftArrow => "left",
            KeyCode.RightArrow => "right",
            _ => code.ToString().ToLowerInvariant()
        };
    }

    /// <summary>Legacy input manager, read from <see cref="InputState"/>.</summary>
    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => InputState.WasPressed(InputState.KeyName(key));
        public static bool GetKey(KeyCode key) => InputState.IsHeld(InputState.KeyName(key));
        public static bool GetMouseButtonDown(int button) => InputState.WasPressed("mouse" + button);
        public static Vector3 mousePosition => InputState.MousePosition;
    }
}
