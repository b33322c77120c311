// Stand-in for UnityEngine.Time and Unity's main-thread SynchronizationContext (engine stand-in, not Unity).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime => deltaTime;
        public static float time { get; private set; }
        public static int frameCount { get; private set; }

        /// <summary>Real seconds since start-up.</summary>
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        internal static void Reset()
        {
            deltaTime = time = 0f;
            frameCount = 0;
        }

        internal static void Advance(float dt)
        {
            frameCount++;
            deltaTime = dt;
            time += dt;
        }
    }

    /// <summary>Posted work runs once per frame on the main thread, so `await Task.Yield()` resumes on the next frame.</summary>
    internal sealed class MainThreadContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback d, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

        /// <summary>Runs the work posted before this call; work posted while running waits for the next frame.</summary>
        public void Pump()
        {
            for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--)
            {
                try
                {
                    item.d(item.state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public void Clear() => queue.Clear();
    }
}
