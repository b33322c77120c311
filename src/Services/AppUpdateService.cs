/*
 * Polls the metaserver's downloads/latest endpoint for the Windows build entry and compares its
 * version string with Application.version by exact equality, not by version order. One instance is
 * created after the first scene loads and kept across scene changes. Start runs one check at once
 * and then one every RecheckInterval seconds. A differing version sets UpdateAvailable, builds a
 * UI Toolkit overlay with a badge and a confirmation modal on first need, and shows the modal
 * unless the user chose "later" for that same version. A matching or missing entry clears the
 * state and hides both badge and modal.
 */
using Configs;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UIElements;
using Button = UnityEngine.UIElements.Button;

namespace Services
{
    /// <summary>
    /// Проверяет наличие обновлений приложения через мета-сервер.
    /// Bootstrap — RuntimeInitializeOnLoadMethod → создаёт [AppUpdateService] с DontDestroyOnLoad,
    /// выживающим между сценами.
    /// Overlay через UIElements.
    /// Подтверждение обновления — внутриигровой модал; URL берётся из ответа сервера.
    /// </summary>
    public class AppUpdateService : MonoBehaviour
    {
        // --- палитра ---
        static readonly Color Gold = new Color(0.854f, 0.647f, 0.125f);
        /// <summary>
        /// DarkText colours the badge glyph and the update button text; the badge border repeats
        /// its RGB with alpha 0.9.
        /// </summary>
        static readonly Color DarkText = new Color(0.066f, 0.082f, 0.145f);

        // --- состояние ---
        private const string Platform = "windows";
        /// <summary>
        /// Seconds between checks, passed to InvokeRepeating as both the first delay and the repeat
        /// rate, so the second check comes 300 seconds after the one Start runs directly.
        /// </summary>
        private const float RecheckInterval = 300f;
        /// <summary>
        /// Null after an up-to-date result, which makes the next version found count as changed in
        /// SetUpdateAvailable.
        /// </summary>
        private string latestVersion;
        private string downloadUrl;           // только из ответа сервера
        private string dismissedVersion;      // «Позже» — не беспокоить до новой версии

        /// <summary>
        /// Set in Awake; Bootstrap checks it so a second bootstrap creates nothing, and Awake
        /// destroys any extra instance's GameObject.
        /// </summary>
        public static AppUpdateService Instance { get; private set; }
        /// <summary>
        /// True from a check that found a differing version until a check that finds none;
        /// ShowUpdatePrompt refuses to open without it.
        /// </summary>
        public bool UpdateAvailable { get; private set; }

        // --- overlay ---
        private UIDocument overlayDoc;
        /// <summary>
        /// Overlay fields are created by EnsureOverlay and stay null while PanelSettings cannot be
        /// loaded, so each use checks for null.
        /// </summary>
        private VisualElement badge;
        private VisualElement modalLayer;
        private Label promptInfo;
        private Button btnUpdate;
        /// <summary>
        /// Guards StartUpdate against re-entry; because OpenURL returns at once, it is set and
        /// cleared within one call.
        /// </summary>
        private bool isUpdating;

        // ------------------------------------------------------------------ service

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Bootstrap()
        {
            // AfterSceneLoad runs this once after the first scene has loaded; an existing instance
            // makes it a no-op.
            if (Instance != null)
            {
                return;
            }
            var go = new GameObject("[AppUpdateService]");
            go.AddComponent<AppUpdateService>();
            // Keeps the object, and the UIDocument added to it later, alive across scene loads.
            DontDestroyOnLoad(go);
        }

        private void Awake()
        {
            // A duplicate removes its whole GameObject, not only this component.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }

        // Вся проверка обёрнута try — если downloads/latest, JSON или сеть
        // сломаются, мы логируем warning и живём без бейджа.
        private void Start()
        {
            // The returned task is discarded; Start returns immediately and the first check
            // finishes on later frames.
            SafeCheckAsync();
            InvokeRepeating(nameof(PeriodicCheck), RecheckInterval, RecheckInterval);
        }

        /// <summary>
        /// Parameterless wrapper that InvokeRepeating calls by name; it starts a new check and
        /// discards its task.
        /// </summary>
        private void PeriodicCheck() => SafeCheckAsync();

        private async Task SafeCheckAsync()
        {
            // Only the exception message is logged, without the stack trace.
            try { await CheckAsync(); }
            catch (Exception e) { Debug.LogWarning("[AppUpdate] проверка не удалась: " + e.Message); }
        }

        // ------------------------------------------------------------------ проверка

        private async Task CheckAsync()
        {
            string url = MetaserverConfig.BaseUrl + "/downloads/latest";

            using var req = UnityWebRequest.Get(url);
            // Timeout is in seconds; a timeout arrives as a non-Success result handled below, not
            // as an exception.
            req.timeout = 10;
            var op = req.SendWebRequest();
            // Polls the operation once per Task.Yield; under Unity's synchronization context the
            // method resumes on the main thread, which the later UI calls need.
            while (!op.isDone)
            {
                await Task.Yield();
            }

            // A failed request leaves UpdateAvailable, badge and modal as the previous check set
            // them.
            if (req.result != UnityWebRequest.Result.Success)
            {
                Debug.Log("[AppUpdate] downloads/latest недоступен: " + req.error);
                return;
            }

            // Malformed JSON throws here and lands in SafeCheckAsync; a body that parses to null
            // makes the null-conditional chain yield a null info.
            var resp = JsonConvert.DeserializeObject<LatestResponse>(req.downloadHandler.text);
            // Platform is the constant "windows", so For returns the Windows entry.
            var info = resp?.Data?.For(Platform);

            // Нет записи под нашу платформу — считаем актуальным.
            if (info == null || string.IsNullOrEmpty(info.Url) || string.IsNullOrEmpty(info.Version))
            {
                SetUpToDate();
                return;
            }

            string installed = Application.version;
            // Equality, not ordering: an installed 1.3.0 against a server entry of 1.2.0 still
            // counts as an update available.
            if (string.Equals(info.Version, installed, StringComparison.Ordinal))
            {
                Debug.Log("[AppUpdate] версия актуальна: " + installed);
                SetUpToDate();
                return;
            }

            Debug.Log("[AppUpdate] доступно обновление: " + installed + " -> " + info.Version);
            SetUpdateAvailable(info.Version, info.Url);
        }

        /// <summary>
        /// Clearing latestVersion means the next update found counts as new, which also clears any
        /// earlier "later" choice in SetUpdateAvailable.
        /// </summary>
        private void SetUpToDate()
        {
            UpdateAvailable = false;
            latestVersion = null;
            downloadUrl = null;
            if (badge != null)
            {
                badge.style.display = DisplayStyle.None;
            }
            HideModal();
        }

        private void SetUpdateAvailable(string version, string url)
        {
            // Computed before latestVersion is overwritten. Example: after "later" on 1.2.0, a
            // repeat 1.2.0 keeps the dismissal and shows only the badge; a later 1.3.0 clears it
            // and opens the modal.
            bool versionChanged = !string.Equals(version, latestVersion, StringComparison.Ordinal);
            UpdateAvailable = true;
            latestVersion = version;
            downloadUrl = url;
            // Must run before the badge is shown, since it creates the badge; without
            // PanelSettings the badge stays null and ShowUpdatePrompt opens the URL directly.
            EnsureOverlay();
            if (badge != null)
            {
                badge.style.display = DisplayStyle.Flex;
            }
            if (versionChanged)
            {
                dismissedVersion = null;
            }
            // Confirming with the update button does not set dismissedVersion, so each periodic
            // check that still finds the same version reopens the modal.
            if (!string.Equals(version, dismissedVersion, StringComparison.Ordinal))
            {
                ShowUpdatePrompt();
            }
        }

        // ------------------------------------------------------------------ модал подтверждения

        public void ShowUpdatePrompt()
        {
            // Also the badge's click handler, and public for callers through Instance; without a
            // pending update it does nothing.
            if (!UpdateAvailable || string.IsNullOrEmpty(downloadUrl))
            {
                return;
            }
            // If PanelSettings failed to load earlier, overlayDoc is still null and this tries
            // loading it again.
            EnsureOverlay();
            // modalLayer stays null when PanelSettings failed to load, so the browser opens
            // without confirmation; once per version from the periodic checks, as if dismissed.
            if (modalLayer == null)
            {
                // overlay не успел построиться — идём напрямую
                dismissedVersion = latestVersion;
                Application.OpenURL(downloadUrl);
                return;
            }
            // While an update is running the label keeps its current text.
            if (!isUpdating && promptInfo != null)
            {
                promptInfo.text = "Новая версия: " + latestVersion;
            }
            // Keeps the update button disabled for as long as isUpdating is set.
            SetUpdateEnabled(!isUpdating);
            modalLayer.style.display = DisplayStyle.Flex;
        }

        private void HideModal()
        {
            if (modalLayer != null)
            {
                modalLayer.style.display = DisplayStyle.None;
            }
        }

        /// <summary>
        /// Later checks reporting the same version then show only the badge; clicking the badge
        /// still opens the modal, because ShowUpdatePrompt ignores dismissedVersion.
        /// </summary>
        private void OnLater()
        {
            dismissedVersion = latestVersion;
            HideModal();
        }

        /// <summary>
        /// The url comes from the button lambda, which reads downloadUrl at click time; the modal
        /// stays open and the button is enabled again as soon as OpenURL returns.
        /// </summary>
        private void StartUpdate(string url)
        {
            if (isUpdating)
            {
                return;
            }
            isUpdating = true;
            SetUpdateEnabled(false);

            Application.OpenURL(url);
            ResetUpdate();
        }

        private void SetUpdateEnabled(bool enabled)
        {
            if (btnUpdate != null)
            {
                btnUpdate.SetEnabled(enabled);
            }
        }

        private void ResetUpdate()
        {
            isUpdating = false;
            SetUpdateEnabled(true);
        }

        private void SetInfo(string text)
        {
            if (promptInfo != null)
            {
                promptInfo.text = text;
            }
        }

        // ================================================================== overlay

        private void EnsureOverlay()
        {
            // After one successful build this returns at once, so the overlay is built only once.
            if (overlayDoc != null)
            {
                return;
            }
            // Path is relative to a Resources folder; a missing asset leaves every overlay field
            // null, so the next call tries again.
            var settings = Resources.Load<PanelSettings>("UI/PanelSettings");
            if (settings == null)
            {
                Debug.LogWarning("[AppUpdate] PanelSettings не найден — overlay не построен");
                return;
            }
            overlayDoc = gameObject.AddComponent<UIDocument>();
            overlayDoc.panelSettings = settings;
            // A high sorting order draws this document above UIDocuments with a lower order on the
            // same panel settings.
            overlayDoc.sortingOrder = 1000;

            var root = overlayDoc.rootVisualElement;
            root.style.flexGrow = 1;
            // The root ignores picking so clicks on empty overlay area reach the UI below; only
            // the badge and a visible modal layer catch input.
            root.pickingMode = PickingMode.Ignore;

            BuildBadge(root);
            BuildModal(root);
        }

        // --- бейдж: квадрат 48x48, золотой, в правом верхнем углу ---
        private void BuildBadge(VisualElement root)
        {
            // A Button wired to ShowUpdatePrompt, so it reopens the modal even after "later".
            badge = new Button(ShowUpdatePrompt) { text = "⬆" };
            badge.style.position = Position.Absolute;
            badge.style.top = 16;
            badge.style.right = 16;
            badge.style.width = 48;
            badge.style.height = 48;
            badge.style.paddingLeft = 0;
            badge.style.paddingRight = 0;
            badge.style.paddingTop = 0;
            badge.style.paddingBottom = 0;
            badge.style.marginLeft = 0;
            badge.style.marginRight = 0;
            badge.style.marginTop = 0;
            badge.style.marginBottom = 0;
            badge.style.backgroundColor = Gold;
            badge.style.color = DarkText;
            badge.style.fontSize = 24;
            badge.style.unityFontStyleAndWeight = FontStyle.Bold;
            badge.style.unityTextAlign = TextAnchor.MiddleCenter;
            // A radius of 24 is half the 48 px side, so the corners meet into a circle.
            SetRadius(badge, 24);
            SetBorder(badge, new Color(0.066f, 0.082f, 0.145f, 0.9f), 2f);
            // Hidden until SetUpdateAvailable shows it.
            badge.style.display = DisplayStyle.None;
            root.Add(badge);
        }

        // --- модал: полупрозрачный фон + карточка 86% ширины, до 440px ---
        private void BuildModal(VisualElement root)
        {
            modalLayer = new VisualElement();
            modalLayer.style.position = Position.Absolute;
            modalLayer.style.left = 0;
            modalLayer.style.top = 0;
            modalLayer.style.right = 0;
            modalLayer.style.bottom = 0;
            modalLayer.style.alignItems = Align.Center;
            modalLayer.style.justifyContent = Justify.Center;
            modalLayer.style.backgroundColor = new Color(0f, 0f, 0f, 0.65f);
            // Zero insets stretch the layer over the whole root, dimming and blocking everything
            // below while it is shown.
            modalLayer.style.display = DisplayStyle.None;

            var card = new VisualElement();
            // Example: on a 400 px wide panel the card is 344 px; on a 1920 px panel the cap makes
            // it 440 px.
            card.style.width = Length.Percent(86);
            card.style.maxWidth = 440;
            card.style.paddingTop = 28;
            card.style.paddingBottom = 28;
            card.style.paddingLeft = 28;
            card.style.paddingRight = 28;
            card.style.backgroundColor = new Color(0.098f, 0.121f, 0.207f, 0.98f);
            SetRadius(card, 18);
            SetBorder(card, new Color(0.262f, 0.321f, 0.458f, 0.6f), 1f);
            card.style.alignItems = Align.Stretch;

            var title = new Label("Доступно обновление");
            title.style.fontSize = 22;
            title.style.color = Gold;
            title.style.unityFontStyleAndWeight = FontStyle.Bold;
            title.style.unityTextAlign = TextAnchor.MiddleCenter;
            title.style.marginBottom = 8;

            // SetUpdateAvailable assigns latestVersion before building the overlay, so this text
            // is already correct; ShowUpdatePrompt refreshes it anyway.
            promptInfo = new Label("Новая версия: " + latestVersion);
            promptInfo.style.fontSize = 14;
            promptInfo.style.color = new Color(0.698f, 0.658f, 0.588f);
            promptInfo.style.unityTextAlign = TextAnchor.MiddleCenter;
            promptInfo.style.whiteSpace = WhiteSpace.Normal;
            promptInfo.style.marginBottom = 20;

            // The lambda reads downloadUrl when clicked, so it uses the URL from the most recent
            // check.
            btnUpdate = new Button(() => StartUpdate(downloadUrl)) { text = "Обновить" };
            StyleButton(btnUpdate, Gold, DarkText);

            var btnLater = new Button(OnLater) { text = "Позже" };
            StyleButton(btnLater, new Color(0.262f, 0.321f, 0.458f, 0.3f), new Color(0.698f, 0.658f, 0.588f));

            card.Add(title);
            card.Add(promptInfo);
            card.Add(btnUpdate);
            card.Add(btnLater);
            modalLayer.Add(card);
            root.Add(modalLayer);
        }

        /// <summary>
        /// Shared look for both modal buttons; the border is set to zero width and a clear colour.
        /// </summary>
        private static void StyleButton(Button b, Color bg, Color fg)
        {
            b.style.height = 48f;
            b.style.marginTop = 6;
            b.style.backgroundColor = bg;
            b.style.color = fg;
            b.style.fontSize = 16;
            b.style.unityFontStyleAndWeight = FontStyle.Bold;
            SetRadius(b, 12f);
            SetBorder(b, Color.clear, 0f);
        }

        private static void SetRadius(VisualElement e, float r)
        {
            e.style.borderTopLeftRadius = r;
            e.style.borderTopRightRadius = r;
            e.style.borderBottomLeftRadius = r;
            e.style.borderBottomRightRadius = r;
        }

        private static void SetBorder(VisualElement e, Color color, float width)
        {
            e.style.borderTopColor = color;
            e.style.borderBottomColor = color;
            e.style.borderLeftColor = color;
            e.style.borderRightColor = color;
            e.style.borderTopWidth = width;
            e.style.borderBottomWidth = width;
            e.style.borderLeftWidth = width;
            e.style.borderRightWidth = width;
        }

        // ================================================================== JSON DTO

        // ответ downloads/latest: {"data":{"windows":{…},"android":{…}}}
        private class LatestResponse
        {
            [JsonProperty("data")] public PlatformMap Data;
        }

        private class PlatformMap
        {
            [JsonProperty("windows")] public DownloadInfo Windows;
            [JsonProperty("android")] public DownloadInfo Android;

            public DownloadInfo For(string platform) =>
                platform == Platform ? Windows : Android;
        }

        private class DownloadInfo
        {
            [JsonProperty("version")] public string Version;
            [JsonProperty("url")] public string Url;
        }
    }
}
