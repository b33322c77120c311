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
        private readonly Clickable clickable;

        public Button() : this(null) { }

        public Button(Action clickEvent)
        {
            clickable = new Clickable(clickEvent);
            this.AddManipulator(clickable);
        }

        public event Action clicked
        {
            add => clickable.clicked += value;
            remove => clickable.clicked -= value;
        }
    }

    public interface ITextEdition
    {
        string placeholder { get; set; }
    }

    public class TextField : VisualElement, ITextEdition
    {
        public string value { get; set; } = "";
        public ITextEdition textEdition => this;

        string ITextEdition.placeholder { get; set; } = "";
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
        public List<string> choices { get; set; } = new List<string>();

        /// <summary>Index in <see cref="choices"/>; -1 when nothing is chosen.</summary>
        public int index { get; set; } = -1;

        public string value => index >= 0 && index < choices.Count ? choices[index] : null;
    }
}
