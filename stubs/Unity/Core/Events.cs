// Stand-in for UnityEngine.Events (UnityAction, UnityEvent) (engine stand-in, not Unity).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    /// <summary>Runtime listeners, called in order; an exception in one is logged and the rest still run.</summary>
    public abstract class UnityEventBase
    {
        private protected static void Call(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public abstract void RemoveAllListeners();
        public abstract int GetPersistentEventCount();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public override void RemoveAllListeners() => listeners.Clear();
        public override int GetPersistentEventCount() => 0;

        public void Invoke()
        {
            foreach (UnityAction l in listeners.ToArray())
            {
                Call(() => l());
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public override void RemoveAllListeners() => listeners.Clear();
        public override int GetPersistentEventCount() => 0;

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> l in listeners.ToArray())
            {
                Call(() => l(arg0));
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        private readonly List<UnityAction<T0, T1>> listeners = new List<UnityAction<T0, T1>>();

        public void AddListener(UnityAction<T0, T1> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => listeners.Remove(call);
        public override void RemoveAllListeners() => listeners.Clear();
        public override int GetPersistentEventCount() => 0;

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (UnityAction<T0, T1> l in listeners.ToArray())
            {
                Call(() => l(arg0, arg1));
            }
        }
    }
}
