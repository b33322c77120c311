// Stand-in for UnityEngine.UIElements UIDocument, VisualTreeAsset (UXML) and PanelSettings (engine stand-in, not Unity).
using System;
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

    /// <summary>A parsed UXML file. Tags name element types (VisualElement, Label, Button, TextField,
    /// ScrollView, DropdownField); attributes name, class, text, picking-mode.</summary>
    public class VisualTreeAsset : ScriptableObject
    {
        private XElement uxml;

        internal static VisualTreeAsset FromText(string text)
        {
            var asset = CreateInstance<VisualTreeAsset>();
            asset.uxml = XElement.Parse(text);
            return asset;
        }

        internal void CloneTree(VisualElement target)
        {
            foreach (XElement x in uxml.Elements())
            {
                target.Add(Build(x));
            }
        }

        private static VisualElement Build(XElement x)
        {
            // Any other tag, such as a UXML Template or Style, becomes a plain VisualElement. Only
            // name, class, text and picking-mode are read, so inline style attributes that Unity
            // applies are dropped.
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
            if (e is TextElement t)
            {
                t.text = A("text") ?? "";
            }
            foreach (XElement child in x.Elements())
            {
                e.Add(Build(child));
            }
            return e;
        }
    }

    /// <summary>
    /// Only ScaleWithScreenSize is defined; Unity also has ConstantPixelSize and
    /// ConstantPhysicalSize.
    /// </summary>
    public enum PanelScaleMode { ScaleWithScreenSize }

    /// <summary>Panel scaling values; read from a JSON file {"scaleMode","referenceResolution":[w,h],"match"}.</summary>
    public class PanelSettings : ScriptableObject
    {
        public PanelScaleMode scaleMode { get; set; }
        public Vector2Int referenceResolution { get; set; }
        public float match { get; set; }

        internal static PanelSettings FromText(string text)
        {
            JObject j = JObject.Parse(text);
            var ps = CreateInstance<PanelSettings>();
            ps.scaleMode = Enum.Parse<PanelScaleMode>((string)j["scaleMode"]);
            ps.referenceResolution = new Vector2Int((int)j["referenceResolution"][0], (int)j["referenceResolution"][1]);
            ps.match = (float)j["match"];
            return ps;
        }
    }
}
