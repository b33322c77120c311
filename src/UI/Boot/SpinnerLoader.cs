/*
 * When the active scene is named "Boot", a load-time hook adds this component once to the object
 * named "Loader". Awake then hides that object's existing children, builds twelve ticks in a ring
 * and keeps the hierarchy root alive across scene loads. Update fades the ticks each frame so a
 * bright head sweeps clockwise once per second. The static Hide destroys the stored root, and the
 * white sprite is cached statically for all instances.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Ui.Boot
{
    /// <summary>
    /// Turns the hierarchy's "Loader" container into a 12-tick spinner.
    /// Attached at runtime on scene load; children are disabled automatically.
    /// The loader's root is kept alive across scene loads until Hide() is called.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class SpinnerLoader : MonoBehaviour
    {
        private const int TickCount = 12;
        private const float Radius = 38f;
        private const float TickWidth = 6f;
        private const float TickHeight = 18f;
        private const float RevolutionsPerSecond = 1f;
        private static readonly Color TickColor = new Color(0.854f, 0.647f, 0.125f);

        /// <summary>
        /// Built on first use by GetWhiteSprite and reused for every tick afterwards.
        /// </summary>
        private static Sprite whiteSprite;
        /// <summary>
        /// Set by Awake and cleared by Hide.
        /// </summary>
        private static GameObject persistentSplashRoot;

        private Image[] ticks;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Bootstrap()
        {
            if (SceneManager.GetActiveScene().name != "Boot") return;

            var loaderObject = GameObject.Find("Loader");
            if (loaderObject == null) return;
            // Stops a second component from being added, which would build a second ring of ticks.
            if (loaderObject.GetComponent<SpinnerLoader>() != null) return;

            loaderObject.AddComponent<SpinnerLoader>();
        }

        /// <summary>
        /// Destroys the persistent spinner visuals created by SpinnerLoader.
        /// No-op when no spinner is present.
        /// </summary>
        public static void Hide()
        {
            if (persistentSplashRoot == null) return;

            // Destroy takes effect at the end of the frame. The field is cleared right away, so a
            // second call returns early.
            Destroy(persistentSplashRoot);
            persistentSplashRoot = null;
        }

        private void Awake()
        {
            // Leftover children would otherwise stack behind the ticks,
            // so disable them all.
            for (int i = transform.childCount - 1; i >= 0; i--)
                transform.GetChild(i).gameObject.SetActive(false);

            BuildTicks();

            // Keep the loader's root alive across scene loads.
            var loaderRoot = transform.root.gameObject;
            // Skips re-marking a root that is already stored as persistent.
            if (persistentSplashRoot != loaderRoot)
            {
                DontDestroyOnLoad(loaderRoot);
                persistentSplashRoot = loaderRoot;
            }
        }

        private void BuildTicks()
        {
            ticks = new Image[TickCount];
            var rect = (RectTransform)transform;
            var layer = gameObject.layer;
            var sprite = GetWhiteSprite();

            for (int i = 0; i < TickCount; i++)
            {
                var tickObject = new GameObject($"Tick {i}", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image))
                {
                    layer = layer
                };

                var tickRect = (RectTransform)tickObject.transform;
                tickRect.SetParent(rect, false);
                tickRect.anchorMin = tickRect.anchorMax = new Vector2(0.5f, 0.5f);
                tickRect.pivot = new Vector2(0.5f, 0.5f);
                tickRect.sizeDelta = new Vector2(TickWidth, TickHeight);

                // Ticks are 30° apart. Sin on x and cos on y put tick 0 at the top (0, 38) and
                // tick 3 at the right (38, 0), so the indices run clockwise.
                float angle = i * (360f / TickCount);
                float rad = angle * Mathf.Deg2Rad;
                tickRect.anchoredPosition = new Vector2(Mathf.Sin(rad) * Radius, Mathf.Cos(rad) * Radius);
                // The negative angle turns each tick's long side to point along its radius.
                tickRect.localEulerAngles = new Vector3(0f, 0f, -angle);

                var image = tickObject.GetComponent<Image>();
                image.sprite = sprite;
                image.color = TickColor;
                // Keeps the ticks from catching pointer input meant for UI underneath.
                image.raycastTarget = false;
                ticks[i] = image;
            }
        }

        private void Update()
        {
            // Advances 12 ticks per second, so each tick leads for 1/12 s.
            float phase = (Time.time * RevolutionsPerSecond) * TickCount;
            for (int i = 0; i < TickCount; i++)
            {
                float t = (phase - i) % TickCount;
                // The C# remainder keeps the sign of phase - i, so a negative result is wrapped
                // into [0, 12).
                if (t < 0f) t += TickCount;
                t /= TickCount;
                // For example, at phase 6, tick 6 has t = 0 and alpha 1, tick 5 gets about 0.93,
                // and tick 7 has t = 11/12 and alpha about 0.22.
                float alpha = Mathf.Lerp(0.15f, 1f, 1f - t);

                var c = TickColor;
                c.a = alpha;
                ticks[i].color = c;
            }
        }

        private static Sprite GetWhiteSprite()
        {
            if (whiteSprite != null) return whiteSprite;

            var tex = Texture2D.whiteTexture;
            // The texture is white, so Image.color alone sets each tick's final color.
            whiteSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            return whiteSprite;
        }
    }
}
