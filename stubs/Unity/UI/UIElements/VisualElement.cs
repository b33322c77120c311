// Stand-in for UnityEngine.UIElements VisualElement, events and queries (engine stand-in, not Unity).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public interface IEventHandler { }

    public interface IPanel
    {
        VisualElement visualTree { get; }
    }

    public enum PickingMode { Position, Ignore }

    public delegate void EventCallback<in TEventType>(TEventType evt);

    public abstract class EventBase
    {
        public IEventHandler target { get; internal set; }
    }

    /// <summary>Sent by <see cref="UIHost.Click"/> to the clicked element; bubbles to its ancestors.</summary>
    public sealed class ClickEvent : EventBase { }

    /// <summary>A tree node: children, classes, inline style, enabled state and event callbacks.</summary>
    public class VisualElement : IEventHandler
    {
        private readonly List<VisualElement> kids = new List<VisualElement>();
        private readonly List<string> classes = new List<string>();
        private readonly List<(Type type, Action<EventBase> call)> callbacks = new List<(Type, Action<EventBase>)>();

        /// <summary>The UIDocument whose root this is (null for other elements).</summary>
        internal UIDocument document;

        public string name { get; set; }
        public VisualElement parent { get; private set; }
        public InlineStyle style { get; } = new InlineStyle();
        public PickingMode pickingMode { get; set; }
        public bool enabledSelf { get; private set; } = true;
        public bool enabledInHierarchy => enabledSelf && (parent == null || parent.enabledInHierarchy);

        /// <summary>Nothing is laid out: always the empty rectangle.</summary>
        public Rect layout => default;

        /// <summary>Where Add, Clear and childCount go (an inner element for ScrollView).</summary>
        public virtual VisualElement contentContainer => this;
        public int childCount => contentContainer.kids.Count;

        /// <summary>The panel of a tree shown by a UIDocument; its visual tree is the document's root.</summary>
        public IPanel panel
        {
            get
            {
                VisualElement top = this;
                while (top.parent != null)
                {
                    top = top.parent;
                }
                return top.document != null ? new Panel(top) : null;
            }
        }

        public void Add(VisualElement child) => contentContainer.HierarchyAdd(child);

        /// <summary>Adds a physical child, bypassing <see cref="contentContainer"/>.</summary>
        internal void HierarchyAdd(VisualElement child)
        {
            child.parent?.kids.Remove(child);
            child.parent = this;
            kids.Add(child);
        }

        public void Clear()
        {
            foreach (VisualElement k in contentContainer.kids)
            {
                k.parent = null;
            }
            contentContainer.kids.Clear();
        }

        /// <summary>The physical children (a ScrollView's content container included).</summary>
        internal IEnumerable<VisualElement> Children() => kids;

        /// <summary>True when this element is an ancestor of <paramref name="child"/> (not itself).</summary>
        public bool Contains(VisualElement child)
        {
            for (VisualElement p = child?.parent; p != null; p = p.parent)
            {
                if (p == this)
                {
                    return true;
                }
            }
            return false;
        }

        public void AddToClassList(string className)
        {
            if (!classes.Contains(className))
            {
                classes.Add(className);
            }
        }

        public void RemoveFromClassList(string className) => classes.Remove(className);
        public bool ClassListContains(string className) => classes.Contains(className);
        internal IEnumerable<string> GetClasses() => classes;

        public void EnableInClassList(string className, bool enable)
        {
            if (enable)
            {
                AddToClassList(className);
            }
            else
            {
                RemoveFromClassList(className);
            }
        }

        public void SetEnabled(bool value) => enabledSelf = value;

        /// <summary>No effect: there is no keyboard focus in the stand-in.</summary>
        public void Focus() { }

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback) where TEventType : EventBase
        {
            callbacks.Add((typeof(TEventType), e => callback((TEventType)e)));
        }

        /// <summary>Delivers the event to this element, then to each ancestor.</summary>
        internal void SendEvent(EventBase evt)
        {
            evt.target = this;
            for (VisualElement e = this; e != null; e = e.parent)
            {
                foreach (var c in e.callbacks.ToArray())
                {
                    if (c.type == evt.GetType())
                    {
                        c.call(evt);
                    }
                }
            }
        }

        /// <summary>Display None or the class "hidden" (USS is not parsed; that class stands for its display: none).</summary>
        internal bool HiddenSelf => style.display.value == DisplayStyle.None || ClassListContains("hidden");

        /// <summary>Shown in its tree: this and every ancestor have display Flex and no "hidden" class.</summary>
        internal bool IsDisplayed()
        {
            for (VisualElement e = this; e != null; e = e.parent)
            {
                if (e.HiddenSelf)
                {
                    return false;
                }
            }
            return true;
        }

        private sealed class Panel : IPanel
        {
            public Panel(VisualElement root) => visualTree = root;
            public VisualElement visualTree { get; }
        }
    }

    /// <summary>The result of a query: matches in depth-first order.</summary>
    public struct UQueryBuilder<T> where T : VisualElement
    {
        private readonly List<T> matches;

        internal UQueryBuilder(List<T> matches) => this.matches = matches;

        internal List<T> ToList() => matches;

        public void ForEach(Action<T> funcCall) => matches.ForEach(funcCall);
    }

    public static class UQueryExtensions
    {
        public static VisualElement Q(this VisualElement e, string name = null, string className = null) => Q<VisualElement>(e, name, className);

        /// <summary>The first element of type T (itself included, depth-first) with that name and class;
        /// a null or empty name or class does not filter.</summary>
        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
        {
            return Query<T>(e, name, className).ToList().FirstOrDefault();
        }

        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name = null, string className = null) => Query<VisualElement>(e, name, className);

        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
        {
            var found = new List<T>();
            Collect(e, name, className, found);
            return new UQueryBuilder<T>(found);
        }

        private static void Collect<T>(VisualElement e, string name, string className, List<T> found) where T : VisualElement
        {
            if (e is T t && (string.IsNullOrEmpty(name) || e.name == name) && (string.IsNullOrEmpty(className) || e.ClassListContains(className)))
            {
                found.Add(t);
            }
            foreach (VisualElement k in e.Children())
            {
                Collect(k, name, className, found);
            }
        }
    }

    public interface IManipulator
    {
        VisualElement target { get; set; }
    }

    public static class VisualElementExtensions
    {
        public static void AddManipulator(this VisualElement ele, IManipulator manipulator) => manipulator.target = ele;
    }

    /// <summary>Raises <see cref="clicked"/> when a click reaches its target element.</summary>
    public class Clickable : IManipulator
    {
        private VisualElement targetElement;

        public Clickable(Action handler) => clicked += handler;

        public event Action clicked;

        /// <summary>Setting it listens for clicks on the new target.</summary>
        public VisualElement target
        {
            get => targetElement;
            set
            {
                targetElement = value;
                value.RegisterCallback<ClickEvent>(_ => clicked?.Invoke());
            }
        }
    }
}
