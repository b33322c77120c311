// Stand-in for Unity coroutines, AsyncOperation and Invoke timers (engine stand-in, not Unity).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>An operation that ends later; done at once unless a subclass says otherwise.</summary>
    public class AsyncOperation
    {
        public virtual bool isDone => true;
        public virtual float progress => isDone ? 1f : 0f;
    }

    /// <summary>A running coroutine: each step waits one frame.</summary>
    public sealed class Coroutine
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Routine;
        internal int Frame;
        internal bool Done;
    }

    /// <summary>Runs coroutines: the first step at once, later steps once per frame after Update.</summary>
    internal static class Coroutines
    {
        private static readonly List<Coroutine> running = new List<Coroutine>();

        public static void Reset() => running.Clear();

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { Owner = owner, Routine = routine };
            running.Add(co);
            Step(co);
            return co;
        }

        public static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in running)
            {
                c.Done |= c.Owner == (object)owner;
            }
        }

        private static void Step(Coroutine co)
        {
            try
            {
                co.Done = !co.Routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                co.Done = true;
            }
            co.Frame = Time.frameCount;
        }

        /// <summary>Advances every coroutine whose wait is over.</summary>
        public static void Tick()
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (!co.Done && Time.frameCount > co.Frame)
                {
                    Step(co);
                }
            }
            running.RemoveAll(c => c.Done);
        }
    }

    /// <summary>InvokeRepeating timers, fired at the end of each frame until their owner is destroyed.</summary>
    internal static class Invoker
    {
        private sealed class Entry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
            public float Repeat;
        }

        private static readonly List<Entry> entries = new List<Entry>();

        public static void Reset() => entries.Clear();

        public static void Add(MonoBehaviour owner, string method, float time, float repeat)
        {
            entries.Add(new Entry { Owner = owner, Method = method, Time = UnityEngine.Time.time + time, Repeat = repeat });
        }

        public static void Tick()
        {
            foreach (Entry e in entries.ToArray())
            {
                if (!e.Owner)
                {
                    entries.Remove(e);
                }
                else if (UnityEngine.Time.time >= e.Time)
                {
                    e.Time += e.Repeat;
                    Lifecycle.Call(e.Owner, Lifecycle.FindMethod(e.Owner.GetType(), e.Method, 0));
                }
            }
        }
    }
}
