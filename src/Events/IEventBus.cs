using System;

namespace Events
{
    /// <summary>
    /// Typed publish/subscribe, keyed by the event type.
    /// </summary>
    public interface IEventBus
    {
        void Publish<T>(T evt);
        void Subscribe<T>(Action<T> handler);
        void Unsubscribe<T>(Action<T> handler);
    }
}
