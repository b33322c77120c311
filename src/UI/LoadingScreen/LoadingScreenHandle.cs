using System.Threading.Tasks;
using UnityEngine;
using Utils;

namespace Ui.LoadingScreen
{
    /// <summary>
    /// Handle полноэкранного загрузочного экрана. ShowAsync поднимает overlay
    /// поверх всех UI; HideAsync быстро опускает. Обеспечивает минимум 0.5 с
    /// показа чтобы не было дрожания на быстрых переходах.
    /// </summary>
    public class LoadingScreenHandle
    {
        private const float MinDurationSeconds = 0.5f;

        public LoadingScreenController Controller { get; }
        private readonly GameObject host;
        private readonly float shownAt;

        private LoadingScreenHandle(GameObject host, LoadingScreenController controller)
        {
            this.host = host;
            Controller = controller;
            // The timestamp is taken after the two yields in ShowAsync. Real time is used so the
            // minimum duration still holds when Time.timeScale is zero or changed.
            shownAt = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Empty or null texts leave the controller's defaults in place. Progress is always reset
        /// to zero.
        /// </summary>
        public static async Task<LoadingScreenHandle> ShowAsync(string title, string subtitle = null, string status = null)
        {
            GameObject go = new GameObject("LoadingScreen");
            LoadingScreenController controller = go.AddComponent<LoadingScreenController>();
            // Keeps the overlay alive across scene loads, so a scene switch made while it is up
            // does not remove it.
            Object.DontDestroyOnLoad(go);

            if (!string.IsNullOrEmpty(title)) controller.SetTitle(title);
            if (!string.IsNullOrEmpty(subtitle)) controller.SetMapName(subtitle);
            if (!string.IsNullOrEmpty(status)) controller.SetStatus(status);
            controller.SetProgress(0f);

            // Два yield чтобы UIDocument построил визуальное дерево до того как
            // вызывающий код начнёт работу.
            await Task.Yield();
            await Task.Yield();

            return new LoadingScreenHandle(go, controller);
        }

        public async Task HideAsync()
        {
            // Example: hiding 0.2 s after construction waits the remaining 0.3 s, and hiding after
            // 0.5 s or more does not wait.
            float elapsed = Time.realtimeSinceStartup - shownAt;
            if (elapsed < MinDurationSeconds)
            {
                await AsyncDelay.Seconds(MinDurationSeconds - elapsed);
            }

            // The Unity null check covers a host that has already been destroyed, for example by a
            // second HideAsync call.
            if (host != null)
            {
                Object.Destroy(host);
            }
        }
    }
}
