// Stand-in for Unity's script lifecycle: Awake/OnEnable/Start/Update/LateUpdate/OnDisable/OnDestroy by reflection (engine stand-in, not Unity).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        private sealed class Hooks
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy;
            public int Order;
        }

        private static readonly Dictionary<Type, Hooks> hooks = new Dictionary<Type, Hooks>();
        private static readonly List<Component> pending = new List<Component>();
        private static readonly List<Component> ticking = new List<Component>();
        private static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
        private static int suspend;

        public static void Reset()
        {
            pending.Clear();
            ticking.Clear();
            destroyQueue.Clear();
            suspend = 0;
        }

        /// <summary>The most derived instance method of that name and parameter count, private ones included.</summary>
        public static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == paramCount);
                if (m != null)
                {
                    return m;
                }
            }
            return null;
        }

        private static Hooks For(Type t)
        {
            if (!hooks.TryGetValue(t, out Hooks h))
            {
                h = new Hooks
                {
                    Awake = FindMethod(t, "Awake", 0),
                    OnEnable = FindMethod(t, "OnEnable", 0),
                    Start = FindMethod(t, "Start", 0),
                    Update = FindMethod(t, "Update", 0),
                    LateUpdate = FindMethod(t, "LateUpdate", 0),
                    OnDisable = FindMethod(t, "OnDisable", 0),
                    OnDestroy = FindMethod(t, "OnDestroy", 0),
                    Order = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0
                };
                hooks[t] = h;
            }
            return h;
        }

        /// <summary>Calls a lifecycle method; an exception is logged, as Unity does, and the loop goes on.</summary>
        public static void Call(object target, MethodInfo m, params object[] args)
        {
            try
            {
                m?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>Calls the named method, taking <paramref name="args"/>, on every woken MonoBehaviour of <paramref name="objects"/>.</summary>
        public static void Send(IEnumerable<GameObject> objects, string name, params object[] args)
        {
            foreach (Component c in objects.SelectMany(g => g.ComponentList.ToArray()).Where(c => c is MonoBehaviour && c.awoken && !c.destroyed).ToList())
            {
                Call(c, FindMethod(c.GetType(), name, args.Length), args);
            }
        }

        /// <summary>Live objects get lifecycle calls: active in hierarchy and in a loaded scene (not an asset).</summary>
        public static bool IsLive(GameObject go)
        {
            if (go is null || go.destroyed || !go.activeInHierarchy)
            {
                return false;
            }
            SceneData s = SceneRegistry.OwnerOf(go);
            return s != null && s.IsLoaded;
        }

        /// <summary>Calls each handler of an event; one that throws is logged and the others still run.</summary>
        public static void Raise(Delegate handlers, params object[] args)
        {
            foreach (Delegate d in handlers?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                try
                {
                    d.DynamicInvoke(args);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
        }

        public static void Suspend() => suspend++;

        /// <summary>Ends a suspension; the outermost one wakes the components added meanwhile, lowest execution order first.</summary>
        public static void Resume()
        {
            if (--suspend > 0)
            {
                return;
            }
            while (pending.Count > 0)
            {
                var batch = pending.Distinct().OrderBy(c => For(c.GetType()).Order).ToList();
                pending.Clear();
                foreach (Component c in batch)
                {
                    Refresh(c);
                }
            }
        }

        public static void Attach(GameObject go, Component c)
        {
            c.AttachTo(go);
            go.ComponentList.Add(c);
            Refresh(c);
        }

        private static bool WantsEnabled(Component c) => IsLive(c.gameObject) && (!(c is Behaviour b) || b.enabled);

        /// <summary>Brings a component's Awake/OnEnable/OnDisable state in line with its object's state.</summary>
        public static void Refresh(Component c)
        {
            if (c.destroyed)
            {
                return;
            }
            if (suspend > 0 && !(c.enabledNow && !WantsEnabled(c)))
            {
                pending.Add(c);
                return;
            }
            bool live = IsLive(c.gameObject);
            Hooks h = For(c.GetType());
            if (live && !c.awoken)
            {
                c.awoken = true;
                if (h.Start != null || h.Update != null || h.LateUpdate != null)
                {
                    int i = ticking.FindLastIndex(x => For(x.GetType()).Order <= h.Order);
                    ticking.Insert(i + 1, c);
                }
                Call(c, h.Awake);
                if (c.destroyed)
                {
                    return;
                }
            }
            bool wantEnabled = WantsEnabled(c);
            if (wantEnabled && !c.enabledNow)
            {
                c.enabledNow = true;
                Call(c, h.OnEnable);
            }
            else if (!wantEnabled && c.enabledNow)
            {
                c.enabledNow = false;
                Call(c, h.OnDisable);
            }
            if (!IsLive(c.gameObject) && c is MonoBehaviour mb)
            {
                Coroutines.StopAll(mb);
            }
        }

        public static void RefreshHierarchy(GameObject go)
        {
            foreach (Component c in go.ComponentList.ToArray())
            {
                Refresh(c);
            }
            foreach (Transform child in go.transform.ChildList.ToArray())
            {
                RefreshHierarchy(child.gameObject);
            }
        }

        // ---- per-frame calls ----

        private static bool Runs(Component c) => !c.destroyed && c.enabledNow;

        public static void RunStarts()
        {
            foreach (Component c in ticking.ToArray())
            {
                if (Runs(c) && !c.started)
                {
                    c.started = true;
                    // The result of Start is thrown away here, so a Start that returns IEnumerator
                    // never runs its body. Unity runs such a Start as a coroutine.
                    Call(c, For(c.GetType()).Start);
                }
            }
        }

        private static void Run(Func<Hooks, MethodInfo> pick)
        {
            foreach (Component c in ticking.ToArray())
            {
                if (Runs(c) && c.started)
                {
                    Call(c, pick(For(c.GetType())));
                }
            }
            ticking.RemoveAll(c => c.destroyed);
        }

        public static void RunUpdate() => Run(h => h.Update);
        public static void RunLateUpdate() => Run(h => h.LateUpdate);

        // ---- destruction ----

        public static void ScheduleDestroy(Object obj, float t) => destroyQueue.Add((obj, Time.time + t));

        /// <summary>Destroys what was asked for this frame (and delayed destroys now due).</summary>
        public static void RunDestroyQueue()
        {
            var due = destroyQueue.Where(d => d.time <= Time.time).ToList();
            destroyQueue.RemoveAll(d => d.time <= Time.time);
            foreach (var d in due)
            {
                DestroyNow(d.obj);
            }
        }

        private static IEnumerable<GameObject> Subtree(GameObject go) => new[] { go }.Concat(go.transform.ChildList.SelectMany(c => Subtree(c.gameObject)));

        /// <summary>A GameObject goes with its children: OnDisable, then OnDestroy on the woken components; other objects are only marked.</summary>
        public static void DestroyNow(Object obj)
        {
            // Destroying a Component here only marks it destroyed. It gets no OnDisable or
            // OnDestroy and stays in its object's ComponentList. Unity calls both on a destroyed
            // component and removes it from its GameObject.
            if (obj.destroyed || !(obj is GameObject go))
            {
                obj.destroyed = true;
                return;
            }
            List<GameObject> list = Subtree(go).ToList();
            var comps = list.SelectMany(g => g.ComponentList).ToList();
            foreach (Component c in comps.Where(c => c.enabledNow))
            {
                c.enabledNow = false;
                Call(c, For(c.GetType()).OnDisable);
            }
            foreach (Component c in comps.Where(c => c.awoken && !c.destroyed))
            {
                Call(c, For(c.GetType()).OnDestroy);
            }
            foreach (Component c in comps)
            {
                if (c is MonoBehaviour mb)
                {
                    Coroutines.StopAll(mb);
                }
                c.destroyed = true;
            }
            foreach (GameObject g in list)
            {
                g.destroyed = true;
            }
            if (go.transform.ParentRaw != null)
            {
                go.transform.ParentRaw.ChildList.Remove(go.transform);
            }
            else
            {
                SceneRegistry.RemoveRoot(go);
            }
        }
    }
}
