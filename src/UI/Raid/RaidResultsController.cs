/*
 * Shows the end-of-raid screen and its outcome. OnEnable assigns the results layout and clears
 * root. A coroutine then waits one frame before it looks up the elements, applies the background,
 * replays any deferred display call and wires the two scene-change buttons. The outcome comes
 * either from callers, through the Show methods or RenderResult, or from the metaserver's results
 * endpoint when a session id is set. While root is null, each display method stores itself in
 * pendingShow instead of drawing, and only the last such call is replayed.
 */
using Common.Logging;

using Interfaces;
using Models;
using Newtonsoft.Json;
using Reflex.Attributes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Logger = Common.Logging.Logger;

namespace Ui.Raid
{
    [RequireComponent(typeof(UIDocument))]
    public class RaidResultsController : MonoBehaviour
    {
        private const string TAG = "RaidResults";

        [Inject] private IMetaserverService metaserverService;
        [Inject] private IThemeService themeService;

        private VisualElement root;
        private VisualElement resultsCard;
        private VisualElement resultsBg;
        private Label outcomeEmoji;
        private Label outcomeText;
        private Label locationLabel;
        private Label subtitleLabel;
        private Label statTimeValue;
        private Label statCoinsValue;
        private VisualElement btnShelter;
        private VisualElement btnMenu;

        /// <summary>
        /// Read by InitAfterFrame after its one-frame wait, so it must be set by then for results
        /// to be fetched.
        /// </summary>
        private string sessionId;
        /// <summary>
        /// A Show* or RenderResult call made before InitAfterFrame has found the elements of the
        /// current tree; it runs again there.
        /// </summary>
        private System.Action pendingShow;

        public void SetSessionId(string id)
        {
            sessionId = id;
        }

        private void OnEnable()
        {
            var doc = GetComponent<UIDocument>();

            // Panel settings are assigned only when the document has none and the Resources asset
            // exists.
            if (doc.panelSettings == null)
            {
                var ps = Resources.Load<PanelSettings>("UI/PanelSettings");
                if (ps != null) doc.panelSettings = ps;
            }

            var uxml = Resources.Load<VisualTreeAsset>("UI/RaidResults");
            if (uxml == null)
            {
                Logger.Error("RaidResults.uxml not found", TAG);
                return;
            }
            doc.visualTreeAsset = uxml;
            // Cleared until InitAfterFrame has found the elements of the new tree.
            root = null;

            StartCoroutine(InitAfterFrame(doc));
        }

        private System.Collections.IEnumerator InitAfterFrame(UIDocument doc)
        {
            // The coroutine resumes on the next frame, so the queries below run against the tree
            // built from the newly assigned asset.
            yield return null;

            root = doc.rootVisualElement;

            resultsCard = root.Q("results-card");
            resultsBg = root.Q("results-bg");
            outcomeEmoji = root.Q<Label>("results-icon-emoji");
            outcomeText = root.Q<Label>("results-outcome-text");
            locationLabel = root.Q<Label>("results-location");
            subtitleLabel = root.Q<Label>("results-subtitle");
            statTimeValue = root.Q<Label>("stat-time-value");
            statCoinsValue = root.Q<Label>("stat-coins-value");
            btnShelter = root.Q("btn-shelter");
            btnMenu = root.Q("btn-menu");

            SetupBackground();
            // The deferred call runs after the elements are found and the background is set.
            // Clearing it afterwards stops it from replaying on a later enable.
            pendingShow?.Invoke();
            pendingShow = null;

            // Handlers are registered on the elements just found, and each button loads a scene by
            // name.
            btnShelter?.RegisterCallback<ClickEvent>(_ =>
            {
                SceneManager.LoadScene("Shelter");
            });

            btnMenu?.RegisterCallback<ClickEvent>(_ =>
            {
                SceneManager.LoadScene("MainMenu");
            });

            // The fetch is fire-and-forget: the task is discarded, and when it finishes it can
            // overwrite the outcome and coins drawn by an earlier Show call.
            if (!string.IsNullOrEmpty(sessionId))
                _ = LoadResults();
        }

        private void SetupBackground()
        {
            if (resultsBg == null) return;

            if (themeService != null && themeService.IsLoaded)
            {
                var bg = themeService.GetBackground("results");
                if (bg != null)
                {
                    resultsBg.style.backgroundImage = new StyleBackground(bg);
                    return;
                }
            }

            var texture = Resources.Load<Texture2D>("UI/Backgrounds/results_bg");
            if (texture != null)
                resultsBg.style.backgroundImage = new StyleBackground(texture);
        }

        private async System.Threading.Tasks.Task LoadResults()
        {
            // The session id is put straight into the path, so an id of abc requests /results/abc.
            var response = await metaserverService.GetAsync($"/results/{sessionId}");

            if (!response.Success)
            {
                Logger.Error($"Не удалось загрузить результаты: {response.Error}", TAG);
                // On failure the card shows an error heading with the missing-outcome styling, and
                // the location is empty.
                SetOutcome("missing", "?", "ОШИБКА", "", "Не удалось загрузить результаты");
                return;
            }

            var data = JsonConvert.DeserializeObject<RaidResultResponse>(response.RawJson);
            var result = data?.data;
            // A null response object or missing data returns without changing the screen.
            if (result == null) return;

            RenderResult(result);
        }

        public void RenderResult(RaidResult result)
        {
            // When called before InitAfterFrame, the render is deferred, and any later deferred
            // call replaces it.
            if (root == null) { pendingShow = () => RenderResult(result); return; }
            // Only "extracted" and "died" have their own outcome; any other value, including null,
            // shows the missing outcome. Here the location stays empty and the time stat is not
            // touched.
            switch (result.outcome)
            {
                case "extracted":
                    SetOutcome("evacuation", "✓", "ЭВАКУАЦИЯ", "", "Вы успешно эвакуировались из зоны");
                    break;
                case "died":
                    SetOutcome("death", "✕", "ГИБЕЛЬ", "", "Вы погибли. Снаряжение потеряно");
                    break;
                default:
                    SetOutcome("missing", "?", "ПРОПАЛ БЕЗ ВЕСТИ", "", "Связь потеряна. Часть снаряжения утрачена");
                    break;
            }

            if (statCoinsValue != null)
                statCoinsValue.text = $"+{result.coins_gained}";

            Logger.Info($"Результат: {result.outcome}, Монеты: {result.coins_gained}", TAG);
        }

        private void SetOutcome(string outcomeClass, string emoji, string text, string location, string subtitle)
        {
            // All three outcome classes are removed before one is added, so the card carries
            // exactly one of them however often the outcome changes.
            resultsCard?.RemoveFromClassList("outcome-evacuation");
            resultsCard?.RemoveFromClassList("outcome-death");
            resultsCard?.RemoveFromClassList("outcome-missing");
            resultsCard?.AddToClassList($"outcome-{outcomeClass}");

            if (outcomeEmoji != null) outcomeEmoji.text = emoji;
            if (outcomeText != null) outcomeText.text = text;
            // A null location is shown as empty text.
            if (locationLabel != null) locationLabel.text = location ?? "";
            if (subtitleLabel != null) subtitleLabel.text = subtitle;
        }

        /// <summary>
        /// Unlike RenderResult, the three Show methods also fill in the location and the time stat,
        /// and they defer in the same way while root is null.
        /// </summary>
        public void ShowEvacuation(string location, int durationSec, int coins)
        {
            if (root == null) { pendingShow = () => ShowEvacuation(location, durationSec, coins); return; }
            SetOutcome("evacuation", "✓", "ЭВАКУАЦИЯ", location, "Вы успешно эвакуировались из зоны");
            SetStats(durationSec, coins);
        }

        public void ShowDeath(string location, int durationSec, int coins)
        {
            if (root == null) { pendingShow = () => ShowDeath(location, durationSec, coins); return; }
            SetOutcome("death", "✕", "ГИБЕЛЬ", location, "Вы погибли. Снаряжение потеряно");
            SetStats(durationSec, coins);
        }

        public void ShowMissing(string location, int durationSec, int coins)
        {
            if (root == null) { pendingShow = () => ShowMissing(location, durationSec, coins); return; }
            SetOutcome("missing", "?", "ПРОПАЛ БЕЗ ВЕСТИ", location, "Связь потеряна. Часть снаряжения утрачена");
            SetStats(durationSec, coins);
        }

        private void SetStats(int durationSec, int coins)
        {
            if (statTimeValue != null)
            {
                // Integer division splits the seconds into minutes and a two-digit remainder. For
                // example, 125 gives 2:05 and 3600 gives 60:00.
                var m = durationSec / 60;
                var s = durationSec % 60;
                statTimeValue.text = $"{m}:{s:D2}";
            }
            if (statCoinsValue != null)
                statCoinsValue.text = $"+{coins}";
        }
    }
}
