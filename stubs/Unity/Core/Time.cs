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

        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static double timeAsDouble => time;
        public static float unscaledTime { get; internal set; }
        public static float timeSinceLevelLoad => time - LevelLoadTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime => time;
        public static float fixedUnscaledDeltaTime => unscaledDeltaTime;
        public static float smoothDeltaTime => deltaTime;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static bool inFixedTimeStep { get; internal set; }

        /// <summary>Real seconds since start-up.</summary>
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
        public static double realtimeSinceStartupAsDouble => clock.Elapsed.TotalSeconds;

        internal static float LevelLoadTime;

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = LevelLoadTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            unscaledTime += dt;
            time += deltaTime;
        }
    }

    /// <summary>Posted work runs once per frame on the main thread, so `await Task.Yield()` resumes on the next frame.</summary>
    internal sealed class MainThreadContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback d, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public int ThreadId = -1;

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == ThreadId)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            Exception error = null;
            Post(s =>
            {
                try
                {
                    d(s);
                }
                catch (Exception e)
                {
                    error = e;
                }
                finally
                {
                    done.Set();
                }
            }, state);
            done.Wait();
            if (error != null)
            {
                throw error;
            }
        }

        /// <summary>Runs the work posted before this call; work posted while running waits for the next frame.</summary>
        public void Pump()
        {
            int n = queue.Count;
            for (int i = 0; i < n && queue.TryDequeue(out var item); i++)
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

        public void Clear()
        {
            while (queue.TryDequeue(out _))
            {
            }
        }
    }
}
