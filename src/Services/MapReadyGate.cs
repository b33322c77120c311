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
                OnReady -= handler;
                tcs.TrySetResult(true);
            };
            OnReady += handler;
            return tcs.Task;
        }
    }
}
