/*
 * Builds and drives the hub screen, a UI Toolkit document loaded from Resources with a start
 * button, coin counter, season panel, news list and popup menu. On each enable it makes sure the
 * UIDocument has panel settings, assigns the hub layout, looks up named elements, sets the
 * background, wires callbacks and fills in data. Every later step uses the element fields set by
 * QueryElements and skips elements the layout lacks. The start button's texts depend on the
 * injected progress service, and the menu items open overlays found in the scene, cycle the locale
 * or log out.
 */
using System.Threading.Tasks;
using Reflex.Attributes;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Localization.Settings;

using Logger = Common.Logging.Logger;
using Ui.Profile;
using Ui.Settings;
using Services;

namespace Ui.Hub
{
    [RequireComponent(typeof(UIDocument))]
    public class HubScreenController : MonoBehaviour
    {
        private const string TAG = "HubScreen";

        [Inject] private Interfaces.IMetaserverService metaserverService;
        [Inject] private Interfaces.IThemeService themeService;
        [Inject] private Interfaces.IPlayerProgressService playerProgressService;

        private VisualElement root;

        // Hub elements
        private VisualElement hubBg;
        private VisualElement menuBtn;
        private VisualElement menuPopup;
        private Button btnStartGame;
        private Label startText;
        private Label startSubtitle;
        private Label coinsText;
        private Label avatarText;

        // Season elements
        private Label seasonTag;
        private Label seasonTitle;
        private Label seasonProgressText;
        private VisualElement seasonProgressFill;

        // News elements
        private VisualElement newsList;

        // Menu items
        private VisualElement menuProfile;
        private VisualElement menuSettings;
        private VisualElement menuLanguage;
        private VisualElement menuLogout;

        /// <summary>
        /// Mirrors whether the popup lacks the hidden class; ToggleMenu and CloseMenu keep the two
        /// in step.
        /// </summary>
        private bool isMenuOpen;

        private void OnEnable()
        {
            var uiDocument = GetComponent<UIDocument>();

            // Panel settings already set on the UIDocument are kept; only a missing one is loaded
            // from Resources, and if that load fails the whole setup stops before any element is
            // queried.
            if (uiDocument.panelSettings == null)
            {
                var panelSettings = Resources.Load<PanelSettings>("UI/PanelSettings");
                if (panelSettings == null)
                {
                    Logger.Error("PanelSettings not found in Resources/UI/", TAG);
                    return;
                }
                uiDocument.panelSettings = panelSettings;
            }

            var visualTree = Resources.Load<VisualTreeAsset>("UI/HubScreen");
            if (visualTree == null)
            {
                Logger.Error("HubScreen.uxml not found in Resources/UI/", TAG);
                return;
            }

            uiDocument.visualTreeAsset = visualTree;
            root = uiDocument.rootVisualElement;

            // Order matters: the next three calls read the fields that QueryElements fills, and an
            // element absent from the layout leaves its field null.
            QueryElements();
            SetupBackground();
            BindEvents();
            LoadData();
        }

        private void QueryElements()
        {
            // Names must match those in the HubScreen layout; Q returns null for any that are
            // missing or of another type.
            hubBg = root.Q("hub-bg");
            menuBtn = root.Q("menu-btn");
            menuPopup = root.Q("menu-popup");
            btnStartGame = root.Q<Button>("btn-start-game");
            startText = root.Q<Label>("start-text");
            startSubtitle = root.Q<Label>("start-subtitle");
            coinsText = root.Q<Label>("coins-text");
            avatarText = root.Q<Label>("avatar-text");

            seasonTag = root.Q<Label>("season-tag");
            seasonTitle = root.Q<Label>("season-title");
            seasonProgressText = root.Q<Label>("season-progress-text");
            seasonProgressFill = root.Q("season-progress-fill");

            newsList = root.Q("news-list");

            menuProfile = root.Q("menu-profile");
            menuSettings = root.Q("menu-settings");
            menuLanguage = root.Q("menu-language");
            menuLogout = root.Q("menu-logout");
        }

        private void SetupBackground()
        {
            if (hubBg == null) return;

            // The theme's hub background wins when the theme service is present, loaded and has
            // one; otherwise a texture from Resources is used, and if that is missing too the
            // element keeps its layout styling.
            if (themeService != null && themeService.IsLoaded)
            {
                var bg = themeService.GetBackground("hub");
                if (bg != null)
                {
                    hubBg.style.backgroundImage = new StyleBackground(bg);
                    return;
                }
            }

            var texture = Resources.Load<Texture2D>("UI/Backgrounds/hub_bg");
            if (texture != null)
                hubBg.style.backgroundImage = new StyleBackground(texture);
        }

        private void BindEvents()
        {
            menuBtn?.RegisterCallback<ClickEvent>(_ => ToggleMenu());

            // Closes the open menu on any click outside the popup. ClickEvent bubbles, so a click
            // on the menu button reaches this handler right after ToggleMenu has opened the menu;
            // excluding the button and its children stops it from closing again at once.
            root?.RegisterCallback<ClickEvent>(evt =>
            {
                if (!isMenuOpen) return;

                if (evt.target is VisualElement target)
                {
                    if (!menuPopup.Contains(target) && target != menuBtn && !menuBtn.Contains(target))
                        CloseMenu();
                }
            });

            if (btnStartGame != null)
                btnStartGame.clicked += OnStartGame;

            menuProfile?.RegisterCallback<ClickEvent>(_ => OnMenuProfile());
            menuSettings?.RegisterCallback<ClickEvent>(_ => OnMenuSettings());
            menuLanguage?.RegisterCallback<ClickEvent>(_ => OnMenuLanguage());
            menuLogout?.RegisterCallback<ClickEvent>(_ => OnMenuLogoutClicked());
        }

        private void LoadData()
        {
            LoadNews();
            // Started without waiting, so OnEnable returns before progress is loaded; the method
            // logs its own failures.
            RefreshStartButtonAsync();
        }

        private async Task RefreshStartButtonAsync()
        {
            if (playerProgressService == null) return;

            try
            {
                // Loads progress on demand if it is not loaded yet; any exception here or below is
                // caught and only logged, leaving the layout's default start texts.
                if (!playerProgressService.IsProgressLoaded)
                    await playerProgressService.LoadProgressAsync();

                var progress = playerProgressService.PlayerProgress;
                // Counts as saved progress when any of these is non-default: level above 1, some
                // experience or coins, or a non-empty inventory or shelter list; e.g. level 1 with
                // 5 coins counts, a fresh level-1 profile with nothing does not.
                bool hasProgress = progress != null &&
                    (progress.Level > 1 ||
                     progress.Experience > 0 ||
                     progress.Coins > 0 ||
                     progress.Inventory.Count > 0 ||
                     progress.ShelterObjects.Count > 0);

                if (hasProgress)
                {
                    if (startText != null) startText.text = "ПРОДОЛЖИТЬ";
                    if (startSubtitle != null) startSubtitle.text = $"Уровень {progress.Level} · Монет {progress.Coins}";
                    // Coins are only written in this branch; otherwise the coin label keeps its
                    // layout text.
                    SetCoins(progress.Coins);
                }
                else
                {
                    if (startText != null) startText.text = "НАЧАТЬ ИГРУ";
                    if (startSubtitle != null) startSubtitle.text = "Перейти в убежище";
                }
            }
            catch (System.Exception ex)
            {
                Logger.Warning("Не удалось обновить кнопку старта: " + ex.Message, TAG);
            }
        }

        private void ToggleMenu()
        {
            isMenuOpen = !isMenuOpen;
            menuPopup?.EnableInClassList("hidden", !isMenuOpen);
        }

        private void CloseMenu()
        {
            isMenuOpen = false;
            menuPopup?.EnableInClassList("hidden", true);
        }

        private void OnStartGame()
        {
            // An available app update blocks entry to the shelter and shows the update prompt
            // instead.
            if (AppUpdateService.Instance != null && AppUpdateService.Instance.UpdateAvailable)
            {
                Logger.Info("Старт заблокирован: доступно обновление", TAG);
                AppUpdateService.Instance.ShowUpdatePrompt();
                return;
            }

            // Progress is checked only when it is loaded: an empty profile is reset and a save is
            // started before the scene switch, while an unloaded one goes straight to the scene.
            if (playerProgressService != null && playerProgressService.IsProgressLoaded)
            {
                var progress = playerProgressService.PlayerProgress;
                bool hasProgress = progress != null &&
                    (progress.Level > 1 ||
                     progress.Experience > 0 ||
                     progress.Coins > 0 ||
                     progress.Inventory.Count > 0 ||
                     progress.ShelterObjects.Count > 0);

                if (!hasProgress)
                {
                    Logger.Info("Сохранений нет, начинаем новую игру", TAG);
                    playerProgressService.ResetProgress();
                    playerProgressService.SaveProgressAsync();
                }
            }

            Logger.Info("Переход в убежище...", TAG);
            UnityEngine.SceneManagement.SceneManager.LoadScene("Shelter");
        }

        private void OnMenuProfile()
        {
            CloseMenu();
            // The true argument lets the search find the overlay while its GameObject is inactive.
            var profileController = FindObjectOfType<ProfileOverlayController>(true);
            if (profileController != null)
                profileController.Show();
            else
                Logger.Warning("ProfileOverlayController не найден на сцене", TAG);
        }

        private void OnMenuSettings()
        {
            CloseMenu();
            var settingsController = FindObjectOfType<SettingsOverlayController>(true);
            if (settingsController != null)
                settingsController.Show();
            else
                Logger.Warning("SettingsOverlayController не найден на сцене", TAG);
        }

        private void OnMenuLanguage()
        {
            CloseMenu();
            var locales = LocalizationSettings.AvailableLocales?.Locales;
            if (locales == null || locales.Count < 2)
            {
                Logger.Warning("Локалей меньше двух — переключать нечего", TAG);
                return;
            }

            // Cycles to the next locale, wrapping at the end: with three locales the third is
            // followed by the first. If the selected locale is not in the list, IndexOf gives -1
            // and the first locale is chosen.
            int index = locales.IndexOf(LocalizationSettings.SelectedLocale);
            int next = (index + 1) % locales.Count;
            UI.Localizaton.LocaleButtonBehaviour.Select(locales[next]);
            Logger.Info("Локаль переключена: " + locales[next].Identifier.Code, TAG);
        }

        private void OnMenuLogoutClicked()
        {
            // Click callbacks cannot await, so the task is started and discarded.
            _ = OnMenuLogout();
        }

        private async Task OnMenuLogout()
        {
            CloseMenu();
            Logger.Info("Выход из аккаунта...", TAG);

            // The scene changes only after logout completes; without a metaserver service it
            // changes at once.
            if (metaserverService != null)
                await metaserverService.LogoutAsync();

            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
        }

        public void SetSeason(string tag, string title, int currentDay, int totalDays)
        {
            if (seasonTag != null) seasonTag.text = tag;
            if (seasonTitle != null) seasonTitle.text = title;
            if (seasonProgressText != null) seasonProgressText.text = $"День {currentDay} из {totalDays}";

            if (seasonProgressFill != null)
            {
                // Fill width is currentDay as a share of totalDays, e.g. day 3 of 12 gives 25
                // percent; zero or negative total days give an empty bar instead of a division.
                float percent = totalDays > 0 ? (float)currentDay / totalDays * 100f : 0f;
                seasonProgressFill.style.width = new StyleLength(new Length(percent, LengthUnit.Percent));
            }
        }

        public void SetCoins(int amount)
        {
            // Values from 1000 up are shown in thousands with at most one decimal, e.g. 1500 as
            // 1.5k and 12340 as 12.3k; smaller values are shown as they are.
            if (coinsText != null)
                coinsText.text = amount >= 1000 ? $"{amount / 1000f:0.#}k" : amount.ToString();
        }

        private void LoadNews()
        {
            // The entries are fixed strings written in the code.
            AddNewsItem("Обновление 0.4.2", "Баланс оружия, фикс матчмейкинга", "Сегодня");
            AddNewsItem("Новая локация: Шахта", "Опасная шахта с редкими ресурсами", "Вчера");
            AddNewsItem("x2 награды на выходных", "Двойные XP и монеты", "5 апр");
        }

        private void AddNewsItem(string title, string description, string date)
        {
            // Skipped when the layout has no news-list element.
            if (newsList == null) return;

            // Each card is a header row with title and date, then the description and a read-more
            // label, all styled only through the hub-news USS classes.
            var card = new VisualElement();
            card.AddToClassList("hub-news-card");

            var header = new VisualElement();
            header.AddToClassList("hub-news-header");

            var titleLabel = new Label(title);
            titleLabel.AddToClassList("hub-news-card-title");
            header.Add(titleLabel);

            var dateLabel = new Label(date);
            dateLabel.AddToClassList("hub-news-date");
            header.Add(dateLabel);

            card.Add(header);

            var descLabel = new Label(description);
            descLabel.AddToClassList("hub-news-desc");
            card.Add(descLabel);

            var link = new Label("Читать →");
            link.AddToClassList("hub-news-link");
            card.Add(link);

            newsList.Add(card);
        }
    }
}
