// Stand-in for Unity coroutines and yield instructions (Coroutine, WaitForSeconds, WaitForEndOfFrame, AsyncOperation...) (engine stand-in, not Unity).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    /// <summary>Waits while <see cref="keepWaiting"/> is true, checked once per frame.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float until = -1f;

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (until < 0f)
                {
                    until = Time.realtimeSinceStartup + waitTime;
                }
                if (Time.realtimeSinceStartup < until)
                {
                    return true;
                }
                until = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    /// <summary>An operation that ends later; a coroutine yielding it resumes once it is done.</summary>
    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> completedHandlers;
        private bool done;

        public virtual bool isDone => done;
        public virtual float progress => done ? 1f : 0f;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        /// <summary>Raised when done; a handler added after that is called at once.</summary>
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone)
                {
                    value?.Invoke(this);
                }
                else
                {
                    completedHandlers += value;
                }
            }
            remove => completedHandlers -= value;
        }

        /// <summary>Marks the operation done and raises <see cref="completed"/> (for the stand-in's own operations).</summary>
        internal void SetDone()
        {
            done = true;
            Action<AsyncOperation> h = completedHandlers;
            completedHandlers = null;
            try
            {
                h?.Invoke(this);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { None, NextFrame, Seconds, EndOfFrame, Other, Operation }

        internal MonoBehaviour Owner;
        internal IEnumerator Root;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal Wait Kind;
        internal int Frame;
        internal float Until;
        internal Coroutine Other;
        internal AsyncOperation Operation;
        internal bool Done;
    }

    /// <summary>Runs coroutines: the first step at once, later steps once per frame after Update.</summary>
    internal static class Coroutines
    {
        private static readonly List<Coroutine> running = new List<Coroutine>();

        public static void Reset() => running.Clear();

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { Owner = owner, Root = routine };
            co.Stack.Push(routine);
            running.Add(co);
            Step(co);
            return co;
        }

        public static void Stop(MonoBehaviour owner, Coroutine co, IEnumerator routine)
        {
            foreach (Coroutine c in running)
            {
                if (c.Owner == (object)owner && ((co != null && c == co) || (routine != null && c.Root == routine)))
                {
                    c.Done = true;
                }
            }
        }

        public static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in running)
            {
                if (c.Owner == (object)owner)
                {
                    c.Done = true;
                }
            }
        }

        private static void Step(Coroutine co)
        {
            while (!co.Done)
            {
                IEnumerator top = co.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.Done = true;
                    return;
                }
                if (co.Done)
                {
                    return;
                }
                if (!moved)
                {
                    co.Stack.Pop();
                    if (co.Stack.Count == 0)
                    {
                        co.Done = true;
                        return;
                    }
                    continue;
                }
                co.Kind = Coroutine.Wait.NextFrame;
                co.Frame = Time.frameCount;
                switch (top.Current)
                {
                    case WaitForSeconds w:
                        co.Kind = Coroutine.Wait.Seconds;
                        co.Until = Time.time + w.Seconds;
                        return;
                    case WaitForEndOfFrame:
                        co.Kind = Coroutine.Wait.EndOfFrame;
                        return;
                    case Coroutine other:
                        co.Kind = Coroutine.Wait.Other;
                        co.Other = other;
                        return;
                    case AsyncOperation op:
                        co.Kind = Coroutine.Wait.Operation;
                        co.Operation = op;
                        return;
                    case IEnumerator nested:
                        co.Stack.Push(nested);
                        continue;
                    default:
                        return;
                }
            }
        }

        private static bool Ready(Coroutine co, bool endOfFrame)
        {
            if (endOfFrame)
            {
                return co.Kind == Coroutine.Wait.EndOfFrame;
            }
            switch (co.Kind)
            {
                case Coroutine.Wait.NextFrame: return Time.frameCount > co.Frame;
                case Coroutine.Wait.Seconds: return Time.time >= co.Until;
                case Coroutine.Wait.Other: return co.Other.Done;
                case Coroutine.Wait.Operation: return co.Operation.isDone;
                default: return false;
            }
        }

        /// <summary>Advances every coroutine whose wait is over; at end of frame only WaitForEndOfFrame ones.</summary>
        public static void Tick(bool endOfFrame)
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (co.Done)
                {
                    continue;
                }
                if (!co.Owner || !Lifecycle.IsLive(co.Owner.gameObject))
                {
                    co.Done = true;
                    continue;
                }
                if (Ready(co, endOfFrame))
                {
                    Step(co);
                }
            }
            running.RemoveAll(c => c.Done);
        }
    }

    /// <summary>Invoke and InvokeRepeating timers, fired at the end of each frame.</summary>
    internal static class Invoker
    {
        private sealed class Entry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
            public float Repeat;
            public bool Cancelled;
        }

        private static readonly List<Entry> entries = new List<Entry>();

        public static void Reset() => entries.Clear();

        public static void Add(MonoBehaviour owner, string method, float time, float repeat)
        {
            entries.Add(new Entry { Owner = owner, Method = method, Time = UnityEngine.Time.time + Math.Max(time, 0f), Repeat = repeat });
        }

        public static void Cancel(MonoBehaviour owner, string method)
        {
            foreach (Entry e in entries)
            {
                if (e.Owner == (object)owner && (method == null || e.Method == method))
                {
                    e.Cancelled = true;
                }
            }
        }

        public static bool IsInvoking(MonoBehaviour owner, string method) => entries.Exists(e => !e.Cancelled && e.Owner == (object)owner && (method == null || e.Method == method));

        public static void Tick()
        {
            foreach (Entry e in entries.ToArray())
            {
                if (e.Cancelled || UnityEngine.Time.time < e.Time)
                {
                    continue;
                }
                if (!e.Owner)
                {
                    e.Cancelled = true;
                    continue;
                }
                if (e.Repeat > 0f)
                {
                    e.Time += e.Repeat;
                }
                else
                {
                    e.Cancelled = true;
                }
                var m = Lifecycle.FindMethod(e.Owner.GetType(), e.Method, 0);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called.");
                    e.Cancelled = true;
                    continue;
                }
                Lifecycle.Call(e.Owner, m);
            }
            entries.RemoveAll(e => e.Cancelled);
        }
    }
}
