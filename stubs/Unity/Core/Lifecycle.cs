// Stand-in for Unity's script lifecycle: Awake/OnEnable/Start/Update/LateUpdate/OnDisable/OnDestroy by reflection (engine stand-in, not Unity).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        private sealed class Hooks
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationQuit, OnApplicationPause;
            public int Order;
            public bool Ticks => Start != null || Update != null || LateUpdate != null || FixedUpdate != null;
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

        private static bool IsEngineBase(Type t) => t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component)
            || t == typeof(Object) || t == typeof(ScriptableObject) || t == typeof(object) || t == null;

        /// <summary>The most derived instance method of that name and parameter count, private ones included.</summary>
        public static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            for (Type t = type; !IsEngineBase(t); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == paramCount && !m.IsGenericMethodDefinition)
                    {
                        return m;
                    }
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
                    FixedUpdate = FindMethod(t, "FixedUpdate", 0),
                    OnDisable = FindMethod(t, "OnDisable", 0),
                    OnDestroy = FindMethod(t, "OnDestroy", 0),
                    OnApplicationQuit = FindMethod(t, "OnApplicationQuit", 0),
                    OnApplicationPause = FindMethod(t, "OnApplicationPause", 1),
                    Order = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0
                };
                hooks[t] = h;
            }
            return h;
        }

        /// <summary>Calls a lifecycle method; an exception is logged, as Unity does, and the loop goes on.</summary>
        public static object Call(object target, MethodInfo m, params object[] args)
        {
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(target, args.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        /// <summary>Calls a method by name with no argument or with <paramref name="value"/>; true if it exists.</summary>
        public static bool CallMessage(object target, string name, object value)
        {
            MethodInfo m = FindMethod(target.GetType(), name, 1);
            if (m != null && (value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
            {
                Call(target, m, value);
                return true;
            }
            m = FindMethod(target.GetType(), name, 0);
            if (m != null)
            {
                Call(target, m);
                return true;
            }
            return false;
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
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }

        public static void Suspend() => suspend++;

        public static void Resume()
        {
            if (--suspend > 0)
            {
                return;
            }
            suspend = 0;
            while (pending.Count > 0)
            {
                var batch = pending.Distinct().ToList();
                pending.Clear();
                foreach (Component c in batch.OrderBy(c => For(c.GetType()).Order))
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

        /// <summary>Brings a component's Awake/OnEnable/OnDisable state in line with its object's state.</summary>
        public static void Refresh(Component c)
        {
            if (c.destroyed || c.gameObject == null)
            {
                return;
            }
            bool live = IsLive(c.gameObject);
            bool wantEnabled = live && (!(c is Behaviour b) || b.enabled);
            if (suspend > 0 && !(c.enabledNow && !wantEnabled))
            {
                pending.Add(c);
                return;
            }
            Hooks h = For(c.GetType());
            if (live && !c.awoken)
            {
                c.awoken = true;
                if (h.Ticks)
                {
                    int i = ticking.FindLastIndex(x => For(x.GetType()).Order <= h.Order);
                    ticking.Insert(i + 1, c);
                }
                Call(c, h.Awake);
                if (c.destroyed)
                {
                    return;
                }
                live = IsLive(c.gameObject);
                wantEnabled = live && (!(c is Behaviour b2) || b2.enabled);
            }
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
            if (!live && c is MonoBehaviour mb)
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
                    if (Call(c, For(c.GetType()).Start) is IEnumerator e && c is MonoBehaviour mb && mb.gameObject.activeInHierarchy)
                    {
                        mb.StartCoroutine(e);
                    }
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
        public static void RunFixedUpdate() => Run(h => h.FixedUpdate);

        /// <summary>Every woken component of the live objects (for quit and pause messages).</summary>
        private static IEnumerable<Component> Woken() => SceneRegistry.AllObjects(false).SelectMany(g => g.ComponentList.ToArray()).Where(c => c.awoken && !c.destroyed);

        public static void SendQuit()
        {
            foreach (Component c in Woken().ToList())
            {
                Call(c, For(c.GetType()).OnApplicationQuit);
            }
        }

        public static void SendPause(bool paused)
        {
            foreach (Component c in Woken().ToList())
            {
                Call(c, For(c.GetType()).OnApplicationPause, paused);
            }
        }

        // ---- destruction ----

        public static void ScheduleDestroy(Object obj, float t) => destroyQueue.Add((obj, Time.time + Math.Max(t, 0f)));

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

        private static void Subtree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform c in go.transform.ChildList)
            {
                Subtree(c.gameObject, list);
            }
        }

        public static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                var list = new List<GameObject>();
                Subtree(go, list);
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
                    Forget(c);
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
            else if (obj is Transform t)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                if (c.enabledNow)
                {
                    c.enabledNow = false;
                    Call(c, For(c.GetType()).OnDisable);
                }
                if (c.awoken)
                {
                    Call(c, For(c.GetType()).OnDestroy);
                }
                Forget(c);
                c.gameObject?.ComponentList.Remove(c);
            }
            else
            {
                CallMessage(obj, "OnDisable", null);
                CallMessage(obj, "OnDestroy", null);
                obj.destroyed = true;
            }
        }

        private static void Forget(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Coroutines.StopAll(mb);
                Invoker.Cancel(mb, null);
            }
            c.destroyed = true;
        }
    }
}
