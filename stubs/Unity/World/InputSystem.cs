// Stand-in for UnityEngine.InputSystem (Keyboard, Mouse, InputAction, maps, assets), read from InputState (engine stand-in, not Unity).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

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

    public class Vector2Control
    {
        public Vector2 ReadValue() => InputState.MousePosition;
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

    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();
        public Vector2Control position { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl("mouse0");
        public ButtonControl rightButton { get; } = new ButtonControl("mouse1");
    }

    public enum InputActionType { Value, Button, PassThrough }

    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    /// <summary>
    /// An action bound to keys ("&lt;Keyboard&gt;/escape", "&lt;Mouse&gt;/leftButton") or to a "2DVector"
    /// composite. While enabled it raises started and performed on the frame a bound key goes down
    /// (performed again when a Value action's value changes) and canceled when all are released.
    /// </summary>
    public class InputAction : IDisposable
    {
        private static readonly List<InputAction> enabledActions = new List<InputAction>();

        // A binding is one key (part == null) or one part (up/down/left/right) of a composite.
        private readonly List<List<(string part, string key)>> bindings = new List<List<(string, string)>>();
        private bool active;
        private Vector2 lastValue;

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
        public bool triggered => enabled && bindings.Any(b => b.Any(p => InputState.WasPressed(p.key)));

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void AddBinding(string path) => bindings.Add(new List<(string, string)> { (null, KeyOf(path)) });

        public CompositeSyntax AddCompositeBinding(string composite)
        {
            var parts = new List<(string, string)>();
            bindings.Add(parts);
            return new CompositeSyntax(parts);
        }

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
        public bool WasPressedThisFrame() => triggered;
        public bool WasReleasedThisFrame() => enabled && bindings.Any(b => b.Any(p => InputState.WasReleased(p.key)));

        public TValue ReadValue<TValue>() where TValue : struct
        {
            object v = typeof(TValue) == typeof(Vector2) ? Value()
                : typeof(TValue) == typeof(bool) ? IsPressed()
                : (object)(IsPressed() ? 1f : 0f);
            return (TValue)v;
        }

        public override string ToString() => (actionMap != null ? actionMap.name + "/" : "") + name;

        /// <summary>Maps a binding path to an InputState key name; null when not a keyboard or mouse button.</summary>
        internal static string KeyOf(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            int slash = path.IndexOf('/');
            string device = slash > 0 ? path.Substring(0, slash).Trim('<', '>') : "";
            string control = (slash >= 0 ? path.Substring(slash + 1) : path).ToLowerInvariant();
            if (device == "Mouse")
                return control == "leftbutton" ? "mouse0" : control == "rightbutton" ? "mouse1" : null;
            if (device != "Keyboard") return null;
            switch (control)
            {
                case "uparrow": return "up";
                case "downarrow": return "down";
                case "leftarrow": return "left";
                case "rightarrow": return "right";
                case "leftshift": return "shift";
                case "numpadenter": return "enter";
                default: return control;
            }
        }

        private Vector2 Value()
        {
            var v = Vector2.zero;
            foreach (var b in bindings)
            {
                foreach (var (part, key) in b)
                {
                    if (!InputState.IsHeld(key)) continue;
                    switch (part)
                    {
                        case "up": v.y += 1; break;
                        case "down": v.y -= 1; break;
                        case "left": v.x -= 1; break;
                        case "right": v.x += 1; break;
                    }
                }
            }
            return new Vector2(Mathf.Clamp(v.x, -1, 1), Mathf.Clamp(v.y, -1, 1));
        }

        private void Update()
        {
            bool now = bindings.Any(b => b.Any(p => InputState.IsHeld(p.key)));
            var value = Value();
            if (now && !active)
            {
                active = true;
                lastValue = value;
                Raise(started, InputActionPhase.Started);
                Raise(performed, InputActionPhase.Performed);
            }
            else if (now && type == InputActionType.Value && value != lastValue)
            {
                lastValue = value;
                Raise(performed, InputActionPhase.Performed);
            }
            else if (!now && active)
            {
                active = false;
                lastValue = Vector2.zero;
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
            public TValue ReadValue<TValue>() where TValue : struct => action.ReadValue<TValue>();
            public bool ReadValueAsButton() => action.IsPressed();
        }

        public struct CompositeSyntax
        {
            private readonly List<(string, string)> parts;
            internal CompositeSyntax(List<(string, string)> parts) { this.parts = parts; }

            /// <summary>Adds a part ("Up", "Down", "Left", "Right") bound to a key path.</summary>
            public CompositeSyntax With(string part, string path)
            {
                parts.Add((part.ToLowerInvariant(), KeyOf(path)));
                return this;
            }
        }
    }

    public interface IInputActionCollection : IEnumerable<InputAction>
    {
        bool Contains(InputAction action);
        void Enable();
        void Disable();
    }

    public interface IInputActionCollection2 : IInputActionCollection
    {
        InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false);
    }

    public class InputActionMap : IInputActionCollection2, IDisposable
    {
        private readonly List<InputAction> list = new List<InputAction>();

        public InputActionMap(string name = null) { this.name = name; }

        public string name { get; }
        public InputActionAsset asset { get; internal set; }
        public IReadOnlyList<InputAction> actions => list;
        public bool enabled => list.Count > 0 && list.All(a => a.enabled);
        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId, true);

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

        public bool Contains(InputAction action) => list.Contains(action);
        public void Enable() { foreach (var a in list) a.Enable(); }
        public void Disable() { foreach (var a in list) a.Disable(); }
        public void Dispose() => Disable();
        public IEnumerator<InputAction> GetEnumerator() => list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class InputActionAsset : ScriptableObject, IInputActionCollection2
    {
        private readonly List<InputActionMap> maps = new List<InputActionMap>();

        public IReadOnlyList<InputActionMap> actionMaps => maps;

        public InputActionMap AddActionMap(string name)
        {
            var m = new InputActionMap(name) { asset = this };
            maps.Add(m);
            return m;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            var m = maps.FirstOrDefault(x => string.Equals(x.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (m == null && throwIfNotFound) throw new ArgumentException($"No action map '{nameOrId}' in asset");
            return m;
        }

        /// <summary>An action by "Map/Action" or by its name in any map.</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            int slash = actionNameOrId.IndexOf('/');
            var a = slash > 0
                ? FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1))
                : maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(x => x != null);
            if (a == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in asset");
            return a;
        }

        public bool Contains(InputAction action) => maps.Any(m => m.Contains(action));
        public void Enable() { foreach (var m in maps) m.Enable(); }
        public void Disable() { foreach (var m in maps) m.Disable(); }
        public IEnumerator<InputAction> GetEnumerator() => maps.SelectMany(m => m).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Reads the .inputactions JSON: maps[].name, maps[].actions[].name/type, maps[].bindings[] with
        /// path/action, composites ("isComposite") and their parts ("isPartOfComposite", part in "name").
        /// </summary>
        public static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            foreach (var jm in (JArray)JObject.Parse(json)["maps"] ?? new JArray())
            {
                var map = asset.AddActionMap((string)jm["name"]);
                foreach (var ja in (JArray)jm["actions"] ?? new JArray())
                {
                    Enum.TryParse((string)ja["type"] ?? "Value", out InputActionType type);
                    map.AddAction((string)ja["name"], type);
                }
                InputAction.CompositeSyntax? composite = null;
                foreach (var jb in (JArray)jm["bindings"] ?? new JArray())
                {
                    var action = map.FindAction((string)jb["action"] ?? "");
                    if ((bool?)jb["isComposite"] == true)
                        composite = action?.AddCompositeBinding((string)jb["path"]);
                    else if ((bool?)jb["isPartOfComposite"] == true)
                        composite?.With((string)jb["name"], (string)jb["path"]);
                    else
                        action?.AddBinding((string)jb["path"]);
                }
            }
            return asset;
        }
    }
}
