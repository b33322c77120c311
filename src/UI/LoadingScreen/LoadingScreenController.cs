/*
 * Runs a UI Toolkit loading screen. Awake makes sure a UIDocument exists and gives it the loading
 * layout from Resources. OnEnable looks up the named elements, applies a background and picks a
 * tip. Callers then update the title, map name, status and progress through the public setters.
 * Every setter, and Show and Hide, checks its element for null, so calls made before OnEnable, or
 * against a layout that lacks an element, change nothing. Show and Hide switch the display of the
 * loading-root element rather than activating the GameObject.
 */
using System;
using Reflex.Attributes;
using UnityEngine;
using UnityEngine.UIElements;

namespace Ui.LoadingScreen
{
    public class LoadingScreenController : MonoBehaviour
    {
        [Inject] private Interfaces.IThemeService themeService;

        /// <summary>
        /// Only one tip is shown at a time. ShowRandomTip picks an index uniformly, so entries can
        /// be added or removed without any other change.
        /// </summary>
        private static readonly string[] Tips = new[]
        {
            "💡 Собирайте ресурсы у воды — там они обновляются быстрее",
            "💡 Не забывайте проверять карманы одежды",
            "💡 Компас в защищённом слоте не потеряется при гибели",
            "💡 Рюкзак увеличивает грузоподъёмность",
            "💡 Обращайте внимание на звуки — они предупреждают об опасности",
        };

        private UIDocument uiDocument;
        private Label titleLabel;
        private Label mapNameLabel;
        private Label percentLabel;
        private Label statusLabel;
        private Label tipLabel;
        private VisualElement progressFill;
        private VisualElement loadingBg;
        private VisualElement root;

        private void Awake()
        {
            uiDocument = GetComponent<UIDocument>();
            // A UIDocument is added and given panel settings only when none is attached. A
            // document that already exists keeps its own panel settings.
            if (uiDocument == null)
            {
                uiDocument = gameObject.AddComponent<UIDocument>();
                uiDocument.panelSettings = Resources.Load<PanelSettings>("UI/PanelSettings");
            }

            var uxml = Resources.Load<VisualTreeAsset>("UI/LoadingScreen");
            uiDocument.visualTreeAsset = uxml;
        }

        private void OnEnable()
        {
            // This local variable hides the field of the same name. Queries run against the
            // document root, while the field keeps only the loading-root element that Show and
            // Hide switch.
            var root = uiDocument.rootVisualElement;

            this.root = root.Q("loading-root");
            titleLabel = root.Q<Label>("loading-title");
            mapNameLabel = root.Q<Label>("loading-map-name");
            percentLabel = root.Q<Label>("loading-percent");
            statusLabel = root.Q<Label>("loading-status");
            tipLabel = root.Q<Label>("loading-tip");
            progressFill = root.Q("progress-fill");
            loadingBg = root.Q("loading-bg");

            SetupBackground();
            ShowRandomTip();
        }

        private void SetupBackground()
        {
            if (loadingBg == null) return;

            // The theme background comes first. The Resources texture is used when the theme
            // service is absent, is not loaded, or returns no loading background.
            if (themeService != null && themeService.IsLoaded)
            {
                var bg = themeService.GetBackground("loading");
                if (bg != null)
                {
                    loadingBg.style.backgroundImage = new StyleBackground(bg);
                    return;
                }
            }

            var texture = Resources.Load<Texture2D>("UI/Backgrounds/loading_bg");
            if (texture != null)
                loadingBg.style.backgroundImage = new StyleBackground(texture);
        }

        private void ShowRandomTip()
        {
            // Random.Range with int arguments never returns the upper bound, so the index stays
            // within 0 to Length-1.
            if (tipLabel != null && Tips.Length > 0)
                tipLabel.text = Tips[UnityEngine.Random.Range(0, Tips.Length)];
        }

        public void SetTitle(string title)
        {
            if (titleLabel != null) titleLabel.text = title;
        }

        public void SetMapName(string name)
        {
            if (mapNameLabel != null) mapNameLabel.text = name;
        }

        public void SetProgress(float progress)
        {
            // Clamping keeps the bar inside its track. For example, 1.37 becomes 1 (100% width and
            // a 100% label), -0.2 becomes 0, and 0.456 gives a 45.6% width with a 46% label.
            var clamped = Mathf.Clamp01(progress);

            if (progressFill != null)
                progressFill.style.width = new StyleLength(new Length(clamped * 100f, LengthUnit.Percent));

            if (percentLabel != null)
                percentLabel.text = $"{Mathf.RoundToInt(clamped * 100)}%";
        }

        public void SetStatus(string status)
        {
            if (statusLabel != null) statusLabel.text = status;
        }

        public void Show()
        {
            if (root != null) root.style.display = DisplayStyle.Flex;
        }

        public void Hide()
        {
            if (root != null) root.style.display = DisplayStyle.None;
        }
    }
}
