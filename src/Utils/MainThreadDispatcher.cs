using System;
using System.Collections.Concurrent;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Runs queued actions on the main thread during Update; Enqueue may be called from any thread.
    /// </summary>
    public sealed class MainThreadDispatcher : MonoBehaviour
    {
        private static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        private static MainThreadDispatcher instance;

        /// <summary>
        /// Creates the host object before the first scene loads, and DontDestroyOnLoad keeps it
        /// across scene changes.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Initialize()
        {
            if (instance != null) return;

            var go = new GameObject("__MainThreadDispatcher");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<MainThreadDispatcher>();
        }

        public static void Enqueue(Action action)
        {
            if (action == null) return;
            queue.Enqueue(action);
        }

        private void Update()
        {
            // Drains everything queued so far in one frame; what those actions or other threads
            // queue meanwhile waits for the next frame. One action throwing is logged and does
            // not stop the rest.
            int count = queue.Count;
            while (count-- > 0 && queue.TryDequeue(out var action))
            {
                try
                {
                    action?.Invoke();
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[MainThreadDispatcher] Exception: {ex.Message}");
                }
            }
        }
    }
}
