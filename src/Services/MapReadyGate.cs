using System;
using System.Threading.Tasks;
using Interfaces;

namespace Services
{
    /// <summary>
    /// "Дверь": ждём события готовности карты — подписываемся, НЕ опрашиваем каждый кадр.
    /// </summary>
    public sealed class MapReadyGate : IMapReadyGate
    {
        public bool IsReady { get; private set; }

        public event Action OnReady;

        /// <summary>
        /// The waiters of WaitUntilReadyAsync; Reset keeps them, so they complete at the next
        /// MarkReady.
        /// </summary>
        private event Action waiters;

        /// <summary>
        /// Сбрасывает готовность и снимает всех подписчиков OnReady.
        /// </summary>
        public void Reset()
        {
            IsReady = false;
            OnReady = null;
        }

        public void MarkReady()
        {
            // Fires at most once per Reset cycle; repeated calls do nothing.
            if (IsReady) return;
            IsReady = true;
            OnReady?.Invoke();
            waiters?.Invoke();
        }

        public Task WaitUntilReadyAsync()
        {
            if (IsReady) return Task.CompletedTask;
            var tcs = new TaskCompletionSource<bool>();
            Action handler = null;
            handler = () =>
            {
                // The handler removes itself so each waiter is notified once and not kept alive by
                // the event.
                waiters -= handler;
                tcs.TrySetResult(true);
            };
            waiters += handler;
            return tcs.Task;
        }
    }
}
