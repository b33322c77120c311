using System;
using System.Collections.Generic;

namespace Events
{
    /// <summary>
    /// Calls the handlers of exactly the published type synchronously, in subscription order.
    /// A publish walks a snapshot, so handlers may subscribe or unsubscribe meanwhile.
    /// </summary>
    public class EventBus : IEventBus
    {
        private readonly Dictionary<Type, List<Delegate>> handlers = new Dictionary<Type, List<Delegate>>();

        public void Publish<T>(T evt)
        {
            if (!handlers.TryGetValue(typeof(T), out var list)) return;
            foreach (var handler in list.ToArray())
            {
                ((Action<T>)handler)(evt);
            }
        }

        public void Subscribe<T>(Action<T> handler)
        {
            if (!handlers.TryGetValue(typeof(T), out var list))
                handlers[typeof(T)] = list = new List<Delegate>();
            list.Add(handler);
        }

        public void Unsubscribe<T>(Action<T> handler)
        {
            if (handlers.TryGetValue(typeof(T), out var list))
                list.Remove(handler);
        }
    }
}
