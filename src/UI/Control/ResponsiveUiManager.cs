using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace Ui.Control
{
    /// <summary>
    /// Keeps the PanelSettings and root style classes of every active
    /// UIDocument in step with screen orientation and platform.
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    public class ResponsiveUiManager : MonoBehaviour
    {
        // Reference resolutions for each layout.
        private static readonly Vector2Int PortraitRef  = new Vector2Int(800, 1200);
        /// <summary>
        /// Each layout scales from its own reference size, so UI sizes in USS are authored against
        /// these numbers rather than real pixels.
        /// </summary>
        private static readonly Vector2Int LandscapeRef = new Vector2Int(1200, 560);
        private static readonly Vector2Int DesktopRef   = new Vector2Int(1280, 800);

        /// <summary>
        /// Set both by Bootstrap and by Awake. Awake destroys any second instance, so at most one
        /// survives.
        /// </summary>
        public static ResponsiveUiManager Instance { get; private set; }
        public bool IsPortrait { get; private set; }
        public bool IsMobile { get; private set; }

        /// <summary>
        /// Raised only when a resize flips portrait/landscape, not on every resize. The argument is
        /// the new IsPortrait value.
        /// </summary>
        public event Action<bool> OrientationChanged;

        /// <summary>
        /// Runs after the first scene loads, so the manager exists without being placed in any
        /// scene.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Bootstrap()
        {
            if (Instance != null) return;
            var go = new GameObject("[ResponsiveUiManager]");
            Instance = go.AddComponent<ResponsiveUiManager>();
            DontDestroyOnLoad(go);
        }

        /// <summary>
        /// The periodic rescan catches UIDocuments enabled or created after the last resize, which
        /// a size check alone would never style.
        /// </summary>
        private const float ScanInterval = 0.3f;

        private int lastWidth, lastHeight;
        private float scanTimer;
        /// <summary>
        /// Reused across scans to avoid allocating a new set every 0.3 s.
        /// </summary>
        private readonly HashSet<PanelSettings> appliedThisScan = new HashSet<PanelSettings>();

        void Awake()
        {
            if (Instance != null && Instance != this) { Destroy(gameObject); return; }
            Instance = this;
            // A square screen counts as landscape, because the test is strict.
            IsPortrait = Screen.height > Screen.width;
            IsMobile = DetectMobile();
            lastWidth = Screen.width; lastHeight = Screen.height;
            ApplyToActiveRoots();
        }

        void Update()
        {
            if (Screen.width != lastWidth || Screen.height != lastHeight)
            {
                lastWidth = Screen.width; lastHeight = Screen.height;
                var portrait = Screen.height > Screen.width;
                var changed = portrait != IsPortrait;
                IsPortrait = portrait;
                ApplyToActiveRoots();
                if (changed) OrientationChanged?.Invoke(portrait);
            }

            // Unscaled time keeps the rescan running while the game is paused with timeScale 0.
            scanTimer += Time.unscaledDeltaTime;
            if (scanTimer >= ScanInterval)
            {
                scanTimer = 0f;
                ApplyToActiveRoots();
            }
        }

        private void ApplyToActiveRoots()
        {
            // Mobile is re-read on every pass rather than cached from Awake.
            IsMobile = DetectMobile();
            var docs = FindObjectsByType<UIDocument>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            appliedThisScan.Clear();
            foreach (var d in docs)
            {
                var ps = d.panelSettings;
                // One PanelSettings may back several UIDocuments; apply once
                // per scan so the resolution/match settling logic isn't repeated
                // per document (last writer would win otherwise).
                if (ps != null && appliedThisScan.Add(ps)) ApplyScaling(ps);

                var root = d.rootVisualElement;
                // A document with no root gets no classes and no safe-area padding, though its
                // PanelSettings may still have been scaled.
                if (root == null) continue;
                // Each class pair is toggled together, so exactly one of portrait/landscape and
                // one of mobile/desktop is always set.
                root.EnableInClassList("portrait", IsPortrait);
                root.EnableInClassList("landscape", !IsPortrait);
                root.EnableInClassList("mobile", IsMobile);
                root.EnableInClassList("desktop", !IsMobile);
                // Elements that opt in with the .safe-area class are padded
                // by the device's safe-area insets.
                root.Query(className: "safe-area").ForEach(ApplySafeAreaTo);
            }
        }

        private void ApplyScaling(PanelSettings ps)
        {
            ps.scaleMode = PanelScaleMode.ScaleWithScreenSize;
            if (!IsMobile)
            {
                ps.referenceResolution = DesktopRef;
                // With match 1 on desktop, height drives the scale: a 1080-high window gives 1080
                // / 800 = 1.35.
                ps.match = 1f;
                return;
            }

            if (IsPortrait)
            {
                ps.referenceResolution = PortraitRef;
                // With match 0, a 1080-wide portrait phone scales by 1080 / 800 = 1.35 whatever
                // its height.
                ps.match = 0f; // lock width; height follows the ratio
            }
            else
            {
                ps.referenceResolution = LandscapeRef;
                ps.match = 1f; // lock height; width follows the ratio
            }
        }

        private static bool DetectMobile() => Application.isMobilePlatform;

        /// <summary>
        /// Applies Screen.safeArea insets as padding on a UI Toolkit element so
        /// content avoids device notches / rounded corners / bottom bars.
        /// Safe no-op on desktop/editor because insets are zero there.
        /// Screen coords are pixels, USS padding is panel units, so convert via
        /// the panel scale. Element must live in a PanelSettings visual tree.
        /// </summary>
        private void ApplySafeAreaTo(VisualElement el)
        {
            // The panel's visualTree is used only for its laid-out width, from which the
            // pixel-to-panel ratio is derived.
            var panelRoot = el.panel?.visualTree;
            if (panelRoot == null) return; // not attached to a panel yet
            var panelLayout = panelRoot.layout;
            // Before the first layout pass the width is 0. Skipping avoids dividing by zero, and
            // the next scan retries.
            if (panelLayout.width <= 0 || Screen.width <= 0) return;

            // Example: a 1080 px wide screen with an 800-unit-wide panel gives 0.74, so a 90 px
            // notch becomes about 67 units of padding.
            var pxToPanel = panelLayout.width / Screen.width;
            if (float.IsNaN(pxToPanel) || pxToPanel <= 0f) return;

            var safe = Screen.safeArea;
            var leftPx = safe.xMin;
            var rightPx = Screen.width - safe.xMax;
            // Screen.safeArea has its origin at the bottom-left, so the top inset is measured down
            // from the screen height and the bottom inset is yMin.
            var topPx = Screen.height - safe.yMax;
            var bottomPx = safe.yMin;

            el.style.paddingLeft = leftPx * pxToPanel;
            el.style.paddingRight = rightPx * pxToPanel;
            el.style.paddingTop = topPx * pxToPanel;
            el.style.paddingBottom = bottomPx * pxToPanel;
        }
    }
}
