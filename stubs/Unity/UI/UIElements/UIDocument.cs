// Stand-in for UnityEngine.UIElements UIDocument, VisualTreeAsset (UXML) and PanelSettings (engine stand-in, not Unity).
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine.UIElements
{
    /// <summary>Shows a tree cloned from <see cref="visualTreeAsset"/>; assigning the asset rebuilds
    /// <see cref="rootVisualElement"/> at once, and re-enabling the component rebuilds it too.</summary>
    public class UIDocument : MonoBehaviour
    {
        private VisualTreeAsset asset;
        [NonSerialized] private VisualElement root;
        [NonSerialized] private bool built;

        public PanelSettings panelSettings { get; set; }
        public float sortingOrder { get; set; }

        public VisualTreeAsset visualTreeAsset
        {
            get => asset;
            set
            {
                asset = value;
                Rebuild();
            }
        }

        public VisualElement rootVisualElement
        {
            get
            {
                if (root == null)
                {
                    Rebuild();
                }
                return root;
            }
        }

        private void OnEnable()
        {
            if (!built)
            {
                Rebuild();
            }
        }

        private void OnDisable() => built = false;

        private void Rebuild()
        {
            if (root != null)
            {
                root.document = null;
            }
            root = new VisualElement { name = name + "-container", document = this };
            asset?.CloneTree(root);
            built = true;
        }
    }

    public class TemplateContainer : VisualElement { }

    /// <summary>A parsed UXML file. Tags name element types (VisualElement, Label, Button, TextField,
    /// ScrollView, DropdownField); attributes name, class, text, value, label, picking-mode,
    /// is-password-field, placeholder-text, choices, index, enabled. Style tags are skipped.</summary>
    public class VisualTreeAsset : ScriptableObject
    {
        private XElement uxml;

        public static VisualTreeAsset FromText(string text)
        {
            var asset = CreateInstance<VisualTreeAsset>();
            asset.uxml = XElement.Parse(text);
            return asset;
        }

        public TemplateContainer Instantiate()
        {
            var container = new TemplateContainer();
            CloneTree(container);
            return container;
        }

        public void CloneTree(VisualElement target)
        {
            foreach (XElement x in uxml.Elements().Where(x => x.Name.LocalName != "Style"))
            {
                target.Add(Build(x));
            }
        }

        private static VisualElement Build(XElement x)
        {
            VisualElement e = x.Name.LocalName switch
            {
                "Label" => new Label(),
                "Button" => new Button(),
                "TextField" => new TextField(),
                "ScrollView" => new ScrollView(),
                "DropdownField" => new DropdownField(),
                _ => new VisualElement(),
            };
            string A(string attr) => (string)x.Attribute(attr);
            e.name = A("name");
            foreach (string c in (A("class") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                e.AddToClassList(c);
            }
            if (A("picking-mode") == "Ignore")
            {
                e.pickingMode = PickingMode.Ignore;
            }
            if (A("enabled") == "false")
            {
                e.SetEnabled(false);
            }
            if (e is TextElement t && A("text") != null)
            {
                t.text = A("text");
            }
            if (e is TextField f)
            {
                f.label = A("label");
                f.value = A("value") ?? "";
                f.isPasswordField = A("is-password-field") == "true";
                f.textEdition.placeholder = A("placeholder-text") ?? "";
            }
            if (e is DropdownField d)
            {
                d.label = A("label");
                d.choices = (A("choices") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
                d.index = int.TryParse(A("index"), out int i) ? i : -1;
            }
            foreach (XElement child in x.Elements().Where(c => c.Name.LocalName != "Style"))
            {
                e.Add(Build(child));
            }
            return e;
        }
    }

    public enum PanelScaleMode { ConstantPixelSize, ConstantPhysicalSize, ScaleWithScreenSize }

    /// <summary>Panel scaling values; read from a JSON file {"scaleMode","referenceResolution":[w,h],"match"}.</summary>
    public class PanelSettings : ScriptableObject
    {
        public PanelScaleMode scaleMode { get; set; }
        public Vector2Int referenceResolution { get; set; }
        public float match { get; set; }

        public static PanelSettings FromText(string text)
        {
            JObject j = JObject.Parse(text);
            var ps = CreateInstance<PanelSettings>();
            ps.scaleMode = Enum.Parse<PanelScaleMode>((string)j["scaleMode"] ?? "ScaleWithScreenSize");
            ps.referenceResolution = new Vector2Int((int?)j["referenceResolution"]?[0] ?? 1280, (int?)j["referenceResolution"]?[1] ?? 800);
            ps.match = (float?)j["match"] ?? 0f;
            return ps;
        }
    }

    internal static class UIResourceLoaders
    {
        [ModuleInitializer]
        internal static void Register()
        {
            Resources.RegisterLoader(typeof(VisualTreeAsset), file => VisualTreeAsset.FromText(File.ReadAllText(file)));
            Resources.RegisterLoader(typeof(PanelSettings), file => PanelSettings.FromText(File.ReadAllText(file)));
        }
    }
}
