// Stand-in-only host API: clicks, typing and a text dump of the shown UI (engine stand-in, not Unity).
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;

namespace UnityEngine.UIElements
{
    /// <summary>What the host calls to act on the UI by element or GameObject name.</summary>
    public static class UIHost
    {
        /// <summary>Clicks a displayed UI Toolkit element named <paramref name="name"/> (else one whose
        /// text is <paramref name="name"/>): a ClickEvent bubbles from it to its ancestors. Else invokes
        /// an active, interactable uGUI Button on a GameObject of that name (else one whose label's first
        /// words are <paramref name="name"/>, as clones share a name). False when none is found
        /// or the element is disabled.</summary>
        public static bool Click(string name)
        {
            VisualElement e = Find<VisualElement>(name);
            if (e != null)
            {
                if (!e.enabledInHierarchy)
                {
                    Debug.Log($"[UIHost] '{name}' is disabled");
                    return false;
                }
                while (e != null && e.pickingMode == PickingMode.Ignore)
                {
                    e = e.parent;
                }
                e?.SendEvent(new ClickEvent());
                return e != null;
            }
            List<UI.Button> buttons = Live<UI.Button>().Where(b => b.interactable).ToList();
            UI.Button button = buttons.FirstOrDefault(b => b.name == name)
                ?? buttons.FirstOrDefault(b => (b.GetComponentInChildren<UI.Text>()?.text + " ").StartsWith(name + " "));
            button?.onClick.Invoke();
            return button != null;
        }

        /// <summary>Sets the value of a displayed, enabled TextField, or the text of an active TMP_InputField.</summary>
        public static bool Type(string name, string text)
        {
            TextField field = Find<TextField>(name);
            if (field != null && field.enabledInHierarchy)
            {
                field.value = text;
                return true;
            }
            TMP_InputField input = Live<TMP_InputField>().FirstOrDefault(i => i.name == name && i.interactable);
            if (input != null)
            {
                input.text = text;
            }
            return input != null;
        }

        /// <summary>Every displayed UIDocument tree (top sorting order first) and the active uGUI/TMP texts.</summary>
        public static string Show()
        {
            var sb = new StringBuilder();
            foreach (UIDocument doc in Documents())
            {
                PanelSettings ps = doc.panelSettings;
                sb.AppendLine($"[UIDocument {doc.name}, sortingOrder {doc.sortingOrder}]"
                    + (ps == null ? "" : System.FormattableString.Invariant($" panel {ps.scaleMode} {ps.referenceResolution.x}x{ps.referenceResolution.y} match {ps.match}")));
                Dump(doc.rootVisualElement, "  ", sb);
            }
            foreach (Behaviour b in Live<Behaviour>())
            {
                string line = b switch
                {
                    TMP_Text t => $"\"{t.text}\"",
                    UI.Text t => $"\"{t.text}\"",
                    TMP_InputField i => $"value=\"{i.text}\"" + (i.interactable ? "" : " (disabled)"),
                    UI.Button btn => btn.interactable ? "" : "(disabled)",
                    UI.Image img => System.FormattableString.Invariant($"alpha={img.color.a:0.00}"),
                    _ => null,
                };
                if (line != null)
                {
                    sb.AppendLine($"[uGUI] {b.name} ({b.GetType().Name}) {line}".TrimEnd());
                }
            }
            return sb.ToString();
        }

        private static void Dump(VisualElement e, string indent, StringBuilder sb)
        {
            if (e.HiddenSelf)
            {
                return;
            }
            string text = e switch
            {
                TextElement t when !string.IsNullOrEmpty(t.text) => $" \"{t.text}\"",
                TextField f => $" value=\"{f.value}\"" + (f.value.Length == 0 ? $" placeholder=\"{f.textEdition.placeholder}\"" : ""),
                DropdownField d => $" value=\"{d.value}\" choices=[{string.Join(", ", d.choices)}]",
                _ => "",
            };
            bool print = (!string.IsNullOrEmpty(e.name) && !e.name.StartsWith("unity-")) || text.Length > 0;
            if (print)
            {
                string classes = string.Join(" ", e.GetClasses().Select(c => "." + c));
                sb.AppendLine($"{indent}{(string.IsNullOrEmpty(e.name) ? "-" : e.name)} ({e.GetType().Name}){text}"
                    + (classes.Length > 0 ? " " + classes : "") + (e.enabledSelf ? "" : " (disabled)")
                    + (e.style.backgroundImage.texture == null ? "" : $" bg={e.style.backgroundImage.texture.name}"));
            }
            foreach (VisualElement child in e.Children())
            {
                Dump(child, print ? indent + "  " : indent, sb);
            }
        }

        private static IEnumerable<UIDocument> Documents() =>
            Live<UIDocument>().OrderByDescending(d => d.sortingOrder);

        private static IEnumerable<T> Live<T>() where T : Behaviour =>
            Object.FindObjectsOfType<T>().Where(c => c.isActiveAndEnabled);

        /// <summary>The first displayed T named <paramref name="name"/>, else the first displayed T whose text it is.</summary>
        private static T Find<T>(string name) where T : VisualElement
        {
            List<T> all = Documents().SelectMany(d => d.rootVisualElement.Query<T>().ToList()).Where(x => x.IsDisplayed()).ToList();
            return all.FirstOrDefault(x => x.name == name) ?? all.FirstOrDefault(x => x is TextElement t && t.text == name);
        }
    }
}
