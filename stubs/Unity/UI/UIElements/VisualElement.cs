// Stand-in for UnityEngine.UIElements VisualElement, events and queries (engine stand-in, not Unity).
using System;
using System.Collections.Generic;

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
        public IEventHandler currentTarget { get; internal set; }
        internal bool stopped;

        public void StopPropagation() => stopped = true;
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new() { }

    /// <summary>Sent by <see cref="UIHost.Click"/> to the clicked element; bubbles to its ancestors.</summary>
    public sealed class ClickEvent : EventBase<ClickEvent> { }

    /// <summary>A tree node: children, classes, inline style, enabled state and event callbacks.</summary>
    public class VisualElement : IEventHandler
    {
        private readonly List<VisualElement> kids = new List<VisualElement>();
        private readonly List<string> classes = new List<string>();
        private readonly List<(Type type, Delegate callback, Action<EventBase> call)> callbacks = new List<(Type, Delegate, Action<EventBase>)>();

        /// <summary>The UIDocument whose root this is (null for other elements).</summary>
        internal UIDocument document;

        public string name { get; set; }
        public VisualElement parent { get; private set; }
        public InlineStyle style { get; } = new InlineStyle();
        public PickingMode pickingMode { get; set; }
        public bool enabledSelf { get; private set; } = true;
        public bool enabledInHierarchy => enabledSelf && (parent == null || parent.enabledInHierarchy);
        public Rect layout => default;

        /// <summary>Where Add, Clear and childCount go (an inner element for ScrollView).</summary>
        public virtual VisualElement contentContainer => this;
        public int childCount => contentContainer == this ? kids.Count : contentContainer.childCount;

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

        public void Add(VisualElement child)
        {
            if (contentContainer != this)
            {
                contentContainer.Add(child);
                return;
            }
            HierarchyAdd(child);
        }

        /// <summary>Adds a physical child, bypassing <see cref="contentContainer"/>.</summary>
        internal void HierarchyAdd(VisualElement child)
        {
            child.RemoveFromHierarchy();
            child.parent = this;
            kids.Add(child);
        }

        public void Clear()
        {
            if (contentContainer != this)
            {
                contentContainer.Clear();
                return;
            }
            foreach (VisualElement k in kids)
            {
                k.parent = null;
            }
            kids.Clear();
        }

        public void RemoveFromHierarchy()
        {
            parent?.kids.Remove(this);
            parent = null;
        }

        /// <summary>The physical children (a ScrollView's content container included).</summary>
        public IEnumerable<VisualElement> Children() => kids;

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
        public IEnumerable<string> GetClasses() => classes;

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

        /// <summary>The element that last called Focus.</summary>
        public static VisualElement focused { get; private set; }

        public void Focus() => focused = this;

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback) where TEventType : EventBase<TEventType>, new()
        {
            callbacks.Add((typeof(TEventType), callback, e => callback((TEventType)e)));
        }

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback) where TEventType : EventBase<TEventType>, new()
        {
            callbacks.RemoveAll(c => c.callback.Equals(callback));
        }

        /// <summary>Delivers the event to this element, then to each ancestor until stopped.</summary>
        public void SendEvent(EventBase evt)
        {
            evt.target ??= this;
            for (VisualElement e = this; e != null && !evt.stopped; e = e.parent)
            {
                evt.currentTarget = e;
                foreach (var c in e.callbacks.ToArray())
                {
                    if (c.type == evt.GetType())
                    {
                        c.call(evt);
                    }
                }
            }
        }

        /// <summary>Shown: this and every ancestor have display Flex and no "hidden" class, and the
        /// tree's UIDocument is active and enabled.</summary>
        public bool IsDisplayed()
        {
            VisualElement e = this;
            while (true)
            {
                if (e.style.display.value == DisplayStyle.None || e.ClassListContains("hidden"))
                {
                    return false;
                }
                if (e.parent == null)
                {
                    return e.document != null && e.document.isActiveAndEnabled;
                }
                e = e.parent;
            }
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

        public List<T> ToList() => new List<T>(matches);

        public void ForEach(Action<T> funcCall)
        {
            foreach (T m in matches)
            {
                funcCall(m);
            }
        }
    }

    public static class UQueryExtensions
    {
        public static VisualElement Q(this VisualElement e, string name = null, string className = null) => Q<VisualElement>(e, name, className);

        /// <summary>The first element of type T (itself included, depth-first) with that name and class;
        /// a null or empty name or class does not filter.</summary>
        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
        {
            var found = new List<T>();
            Collect(e, name, className, found, true);
            return found.Count > 0 ? found[0] : null;
        }

        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name = null, string className = null) => Query<VisualElement>(e, name, className);

        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
        {
            var found = new List<T>();
            Collect(e, name, className, found, false);
            return new UQueryBuilder<T>(found);
        }

        private static bool Collect<T>(VisualElement e, string name, string className, List<T> found, bool firstOnly) where T : VisualElement
        {
            if (e is T t && (string.IsNullOrEmpty(name) || e.name == name) && (string.IsNullOrEmpty(className) || e.ClassListContains(className)))
            {
                found.Add(t);
                if (firstOnly)
                {
                    return true;
                }
            }
            foreach (VisualElement k in e.Children())
            {
                if (Collect(k, name, className, found, firstOnly))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public interface IManipulator
    {
        VisualElement target { get; set; }
    }

    public static class VisualElementExtensions
    {
        public static void AddManipulator(this VisualElement ele, IManipulator manipulator)
        {
            if (manipulator != null)
            {
                manipulator.target = ele;
            }
        }
    }

    /// <summary>Raises <see cref="clicked"/> when a click reaches its target element.</summary>
    public class Clickable : IManipulator
    {
        private VisualElement targetElement;

        public Clickable(Action handler) => clicked += handler;

        public event Action clicked;

        public VisualElement target
        {
            get => targetElement;
            set
            {
                targetElement?.UnregisterCallback<ClickEvent>(OnClick);
                targetElement = value;
                targetElement?.RegisterCallback<ClickEvent>(OnClick);
            }
        }

        private void OnClick(ClickEvent evt) => clicked?.Invoke();
    }
}
