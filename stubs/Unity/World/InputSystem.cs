// Stand-in for UnityEngine.InputSystem (Keyboard, InputAction, maps, assets), read from InputState (engine stand-in, not Unity).
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class ButtonControl
    {
        private readonly string key;
        internal ButtonControl(string key) { this.key = key; }
        public bool wasPressedThisFrame => InputState.WasPressed(key);
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(string key) : base(key) { }
    }

    public class Keyboard
    {
        /// <summary>Always present in the stand-in.</summary>
        public static Keyboard current { get; } = new Keyboard();

        public KeyControl tabKey { get; } = new KeyControl("tab");
    }

    public enum InputActionType { Button }

    /// <summary>
    /// An action bound to one key ("&lt;Keyboard&gt;/escape"). While enabled it raises started and performed
    /// on the frame the key goes down.
    /// </summary>
    public class InputAction
    {
        private static readonly List<InputAction> enabledActions = new List<InputAction>();

        private readonly string key;
        private bool active;

        internal InputAction(string binding) => key = binding.Substring(binding.IndexOf('/') + 1).ToLowerInvariant();

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;

        public void Enable()
        {
            if (!enabledActions.Contains(this))
            {
                enabledActions.Add(this);
            }
        }

        public void Disable()
        {
            enabledActions.Remove(this);
            active = false;
        }

        private void Update()
        {
            if (InputState.IsHeld(key) != active)
            {
                active = !active;
                // Only a press raises events, with started and performed in the same update; a
                // release just clears active, where Unity would raise canceled.
                if (active)
                {
                    Raise(started);
                    Raise(performed);
                }
            }
        }

        private static void Raise(Action<CallbackContext> handler) => Lifecycle.Raise(handler, new CallbackContext());

        /// <summary>Called by InputState at the start of each frame.</summary>
        internal static void UpdateAll()
        {
            foreach (var a in enabledActions.ToArray())
            {
                a.Update();
            }
        }

        public struct CallbackContext
        {
        }
    }

    public class InputActionMap
    {
        private readonly List<InputAction> list = new List<InputAction>();

        public InputAction AddAction(string name, InputActionType type, string binding)
        {
            // The name and type are dropped here, so these actions can't be found by name as they
            // can in Unity.
            var a = new InputAction(binding);
            list.Add(a);
            return a;
        }

        public void Enable() => list.ForEach(a => a.Enable());
        public void Disable() => list.ForEach(a => a.Disable());
    }

    public class InputActionAsset : ScriptableObject
    {
        private readonly List<InputActionMap> maps = new List<InputActionMap>();

        public InputActionMap AddActionMap(string name)
        {
            var m = new InputActionMap();
            maps.Add(m);
            return m;
        }

        public void Enable() => maps.ForEach(m => m.Enable());
        public void Disable() => maps.ForEach(m => m.Disable());
    }
}
