// Stand-in for UnityEngine.InputSystem (Keyboard, InputAction, maps, assets), read from InputState (engine stand-in, not Unity).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public class ButtonControl
    {
        internal readonly string key;
        internal ButtonControl(string key) { this.key = key; }
        public bool isPressed => InputState.IsHeld(key);
        public bool wasPressedThisFrame => InputState.WasPressed(key);
        public bool wasReleasedThisFrame => InputState.WasReleased(key);
        public float ReadValue() => isPressed ? 1f : 0f;
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(string key) : base(key) { }
    }

    public class Keyboard
    {
        private readonly Dictionary<string, KeyControl> controls = new Dictionary<string, KeyControl>();

        /// <summary>Always present in the stand-in.</summary>
        public static Keyboard current { get; } = new Keyboard();

        private KeyControl K(string key)
        {
            if (!controls.TryGetValue(key, out var c)) controls[key] = c = new KeyControl(key);
            return c;
        }

        public KeyControl aKey => K("a"); public KeyControl bKey => K("b"); public KeyControl cKey => K("c");
        public KeyControl dKey => K("d"); public KeyControl eKey => K("e"); public KeyControl fKey => K("f");
        public KeyControl gKey => K("g"); public KeyControl hKey => K("h"); public KeyControl iKey => K("i");
        public KeyControl jKey => K("j"); public KeyControl kKey => K("k"); public KeyControl lKey => K("l");
        public KeyControl mKey => K("m"); public KeyControl nKey => K("n"); public KeyControl oKey => K("o");
        public KeyControl pKey => K("p"); public KeyControl qKey => K("q"); public KeyControl rKey => K("r");
        public KeyControl sKey => K("s"); public KeyControl tKey => K("t"); public KeyControl uKey => K("u");
        public KeyControl vKey => K("v"); public KeyControl wKey => K("w"); public KeyControl xKey => K("x");
        public KeyControl yKey => K("y"); public KeyControl zKey => K("z");
        public KeyControl digit0Key => K("0"); public KeyControl digit1Key => K("1"); public KeyControl digit2Key => K("2");
        public KeyControl digit3Key => K("3"); public KeyControl digit4Key => K("4"); public KeyControl digit5Key => K("5");
        public KeyControl digit6Key => K("6"); public KeyControl digit7Key => K("7"); public KeyControl digit8Key => K("8");
        public KeyControl digit9Key => K("9");
        public KeyControl escapeKey => K("escape"); public KeyControl tabKey => K("tab");
        public KeyControl spaceKey => K("space"); public KeyControl enterKey => K("enter");
        public KeyControl leftShiftKey => K("shift"); public KeyControl shiftKey => K("shift");
        public KeyControl upArrowKey => K("up"); public KeyControl downArrowKey => K("down");
        public KeyControl leftArrowKey => K("left"); public KeyControl rightArrowKey => K("right");
    }

    public enum InputActionType { Value, Button, PassThrough }

    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    /// <summary>
    /// An action bound to keys ("&lt;Keyboard&gt;/escape"). While enabled it raises started and performed
    /// on the frame a bound key goes down and canceled when all bound keys are up again.
    /// </summary>
    public class InputAction : IDisposable
    {
        private static readonly List<InputAction> enabledActions = new List<InputAction>();

        private readonly List<string> keys = new List<string>();
        private bool active;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null,
            string interactions = null, string processors = null, string expectedControlType = null)
        {
            this.name = name;
            this.type = type;
            if (!string.IsNullOrEmpty(binding)) AddBinding(binding);
        }

        public string name { get; }
        public InputActionType type { get; }
        public InputActionMap actionMap { get; internal set; }
        public bool enabled { get; private set; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void AddBinding(string path) => keys.Add(KeyOf(path));

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            active = false;
            phase = InputActionPhase.Waiting;
            enabledActions.Add(this);
        }

        public void Disable()
        {
            if (!enabled) return;
            enabled = false;
            enabledActions.Remove(this);
            if (active) Raise(canceled, InputActionPhase.Canceled);
            active = false;
            phase = InputActionPhase.Disabled;
        }

        public void Dispose() => Disable();

        public bool IsPressed() => enabled && active;

        public override string ToString() => (actionMap != null ? actionMap.name + "/" : "") + name;

        /// <summary>Maps "&lt;Keyboard&gt;/x" to an InputState key name; null for other devices.</summary>
        private static string KeyOf(string path)
        {
            const string prefix = "<Keyboard>/";
            if (path == null || !path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return null;
            string control = path.Substring(prefix.Length).ToLowerInvariant();
            switch (control)
            {
                case "uparrow": return "up";
                case "downarrow": return "down";
                case "leftarrow": return "left";
                case "rightarrow": return "right";
                case "leftshift": return "shift";
                default: return control;
            }
        }

        private void Update()
        {
            bool now = keys.Any(InputState.IsHeld);
            if (now && !active)
            {
                active = true;
                Raise(started, InputActionPhase.Started);
                Raise(performed, InputActionPhase.Performed);
            }
            else if (!now && active)
            {
                active = false;
                Raise(canceled, InputActionPhase.Canceled);
                phase = InputActionPhase.Waiting;
            }
        }

        private void Raise(Action<CallbackContext> handler, InputActionPhase p)
        {
            phase = p;
            try
            {
                handler?.Invoke(new CallbackContext(this, p));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>Called by InputState at the start of each frame.</summary>
        internal static void UpdateAll()
        {
            foreach (var a in enabledActions.ToArray())
            {
                if (a.enabled) a.Update();
            }
        }

        public struct CallbackContext
        {
            internal CallbackContext(InputAction action, InputActionPhase phase)
            {
                this.action = action;
                this.phase = phase;
            }

            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;
        }
    }

    public class InputActionMap : IDisposable
    {
        private readonly List<InputAction> list = new List<InputAction>();

        public InputActionMap(string name = null) { this.name = name; }

        public string name { get; }
        public IReadOnlyList<InputAction> actions => list;

        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null,
            string interactions = null, string processors = null, string groups = null, string expectedControlType = null)
        {
            var a = new InputAction(name, type, binding) { actionMap = this };
            list.Add(a);
            return a;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var a = list.FirstOrDefault(x => string.Equals(x.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
            if (a == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in map '{name}'");
            return a;
        }

        public void Enable() { foreach (var a in list) a.Enable(); }
        public void Disable() { foreach (var a in list) a.Disable(); }
        public void Dispose() => Disable();
    }

    public class InputActionAsset : ScriptableObject
    {
        private readonly List<InputActionMap> maps = new List<InputActionMap>();

        public IReadOnlyList<InputActionMap> actionMaps => maps;

        public InputActionMap AddActionMap(string name)
        {
            var m = new InputActionMap(name);
            maps.Add(m);
            return m;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            var m = maps.FirstOrDefault(x => string.Equals(x.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (m == null && throwIfNotFound) throw new ArgumentException($"No action map '{nameOrId}' in asset");
            return m;
        }

        public void Enable() { foreach (var m in maps) m.Enable(); }
        public void Disable() { foreach (var m in maps) m.Disable(); }
    }
}
