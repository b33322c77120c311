// Stand-in for UnityEngine.UIElements controls: Label, Button, TextField, ScrollView, DropdownField (engine stand-in, not Unity).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class TextElement : VisualElement
    {
        public string text { get; set; } = "";
    }

    public class Label : TextElement
    {
        public Label() { }

        public Label(string text) => this.text = text;
    }

    /// <summary>A button: a click that reaches it raises <see cref="clicked"/> through its Clickable.</summary>
    public class Button : TextElement
    {
        private Clickable clickableField;

        public Button() : this(null) { }

        public Button(Action clickEvent) => clickable = new Clickable(clickEvent);

        public Clickable clickable
        {
            get => clickableField;
            set
            {
                if (clickableField != null)
                {
                    clickableField.target = null;
                }
                clickableField = value;
                this.AddManipulator(value);
            }
        }

        public event Action clicked
        {
            add => clickableField.clicked += value;
            remove => clickableField.clicked -= value;
        }
    }

    public interface ITextEdition
    {
        string placeholder { get; set; }
    }

    public class TextField : VisualElement, ITextEdition
    {
        private string placeholderText = "";

        public string label { get; set; }
        public string value { get; set; } = "";
        public bool isPasswordField { get; set; }
        public ITextEdition textEdition => this;

        string ITextEdition.placeholder
        {
            get => placeholderText;
            set => placeholderText = value;
        }
    }

    /// <summary>Added children go to <see cref="contentContainer"/>, an inner element.</summary>
    public class ScrollView : VisualElement
    {
        private readonly VisualElement content = new VisualElement { name = "unity-content-container" };

        public ScrollView() => HierarchyAdd(content);

        public override VisualElement contentContainer => content;
    }

    public class DropdownField : VisualElement
    {
        private int selected = -1;

        public string label { get; set; }
        public List<string> choices { get; set; } = new List<string>();

        /// <summary>Index in <see cref="choices"/>; -1 when nothing is chosen.</summary>
        public int index
        {
            get => selected;
            set => selected = choices != null && value >= 0 && value < choices.Count ? value : -1;
        }

        public string value
        {
            get => selected >= 0 && selected < choices.Count ? choices[selected] : null;
            set => selected = choices.IndexOf(value);
        }
    }
}
