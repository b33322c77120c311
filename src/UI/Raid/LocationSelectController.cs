/*
 * Loads the location and loadout lists from the metaserver, draws clickable location cards and a
 * loadout dropdown, and runs matchmaking from the single raid button. A click posts a queue
 * request with the chosen location slug, plus the loadout id when the dropdown index is in range,
 * then starts a loop that polls the queue status every two seconds, up to sixty times. A "ready"
 * status leads to accepting the match, joining it through the matchmaking service, raising
 * OnRaidStarted and loading the "Field" scene, using a downloaded map when the map loader has one.
 * The button handlers and the poll loop share the processing flag and the poll generation counter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Logging;
using Interfaces;
using Models;
using Newtonsoft.Json;
using Reflex.Attributes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Utils;
using Logger = Common.Logging.Logger;

namespace Ui.Raid
{
    [RequireComponent(typeof(UIDocument))]
    public class LocationSelectController : MonoBehaviour
    {
        private const string TAG = "LocationSelect";

        [Inject] private IMetaserverService metaserverService;
        [Inject] private IMatchmakingService matchmakingService;
        /// <summary>
        /// Only this service is null-checked before use; without it LoadMapAndTransition falls back
        /// to loading the built-in scene.
        /// </summary>
        [Inject] private IMapLoaderService mapLoaderService;

        /// <summary>
        /// Raised after JoinMatchAsync reports success and before the map and scene loading begins.
        /// </summary>
        public event Action OnRaidStarted;

        private VisualElement root;
        private ScrollView locationList;
        private DropdownField loadoutDropdown;
        private Button btnRaid;
        private Button btnBack;
        private Label statusLabel;

        private GameLocationInfo[] locations;
        /// <summary>
        /// Kept in the same order as the dropdown choices, so dropdown index i refers to
        /// loadouts[i].
        /// </summary>
        private LoadoutInfo[] loadouts;
        /// <summary>
        /// Null until a card is clicked, and only available locations have click handlers, so an
        /// unavailable one is never selected here.
        /// </summary>
        private GameLocationInfo selectedLocation;
        /// <summary>
        /// True from a successful queue request until cancel, failure, leaving the queue or
        /// timeout; while set, the raid button acts as cancel and polling keeps running. Clearing
        /// it gives the button back its "В рейд!" label.
        /// </summary>
        private bool isProcessing
        {
            get => processing;
            set { processing = value; if (!value) btnRaid.text = "В рейд!"; }
        }
        private bool processing;
        /// <summary>
        /// Counts the poll loops started; a loop whose number is no longer the latest stops, so a
        /// cancel followed by a new queue leaves one loop.
        /// </summary>
        private int pollGeneration;

        private void OnEnable()
        {
            var doc = GetComponent<UIDocument>();
            // Panel settings come from Resources only when none are assigned; a missing resource
            // leaves the field unchanged.
            if (doc.panelSettings == null)
            {
                var ps = Resources.Load<PanelSettings>("UI/PanelSettings");
                if (ps != null) doc.panelSettings = ps;
            }

            var asset = Resources.Load<VisualTreeAsset>("UI/LocationSelect");
            if (asset == null)
            {
                Logger.Error("LocationSelect.uxml not found", TAG);
                return;
            }
            doc.visualTreeAsset = asset;
            // The element lookups and button wiring are put off by one frame, to the coroutine
            // below.
            StartCoroutine(InitAfterFrame(doc));
        }

        private System.Collections.IEnumerator InitAfterFrame(UIDocument doc)
        {
            // Waits one frame before reading rootVisualElement and querying the named elements.
            yield return null;
            root = doc.rootVisualElement;

            locationList = root.Q<ScrollView>("location-list");
            loadoutDropdown = root.Q<DropdownField>("loadout-dropdown");
            btnRaid = root.Q<Button>("btn-raid");
            btnBack = root.Q<Button>("btn-back");
            statusLabel = root.Q<Label>("status");

            // The Task returned by OnRaidClicked is discarded; its exceptions are caught inside
            // the method.
            btnRaid.clicked += () => OnRaidClicked();
            btnBack.clicked += OnBackClicked;

            // Not awaited; the coroutine ends while the requests are still running.
            LoadData();
        }

        private async Task LoadData()
        {
            SetStatus("Загрузка...");

            var locResp = await metaserverService.GetAsync("/locations");
            // Logs at most the first 200 characters of the body; a null RawJson makes the whole
            // expression null instead of throwing.
            Logger.Debug($"Locations response: success={locResp.Success}, status={locResp.StatusCode}, raw={locResp.RawJson?.Substring(0, Math.Min(200, locResp.RawJson?.Length ?? 0))}", TAG);
            if (locResp.Success)
            {
                var response = JsonConvert.DeserializeObject<LocationListResponse>(locResp.RawJson);
                // A body with no data leaves locations null, and RenderLocations then shows an
                // empty list.
                locations = response?.data;
                Logger.Debug($"Parsed {locations?.Length ?? 0} locations", TAG);
                RenderLocations();
            }
            else
            {
                SetStatus("Ошибка: " + locResp.Error);
                // When the location request fails, loadouts are never requested and the error
                // stays in the status label.
                return;
            }

            var loadResp = await metaserverService.GetAsync("/loadouts");
            Logger.Debug($"Loadouts response: success={loadResp.Success}, status={loadResp.StatusCode}", TAG);
            // A failed loadout request is not reported: the dropdown keeps its earlier choices and
            // the status is still cleared below.
            if (loadResp.Success)
            {
                var response = JsonConvert.DeserializeObject<LoadoutListResponse>(loadResp.RawJson);
                loadouts = response?.data;
                Logger.Debug($"Parsed {loadouts?.Length ?? 0} loadouts", TAG);
                RenderLoadouts();
            }

            SetStatus("");
        }

        private void RenderLocations()
        {
            // Clearing first lets the list be rebuilt without duplicate cards.
            locationList.Clear();
            if (locations == null) return;

            foreach (var loc in locations)
            {
                var card = new VisualElement();
                card.AddToClassList("location-card");
                // Unavailable cards get the styling class and, further down, no click handler.
                if (!loc.is_available)
                    card.AddToClassList("unavailable");

                var info = new VisualElement();
                info.AddToClassList("location-info");

                var name = new Label(loc.name);
                name.AddToClassList("location-name");
                info.Add(name);

                if (!string.IsNullOrEmpty(loc.description))
                {
                    var desc = new Label(loc.description);
                    desc.AddToClassList("location-desc");
                    info.Add(desc);
                }

                var meta = new VisualElement();
                meta.AddToClassList("location-meta");

                // The level badge is shown only for a positive minimum level, so 0 shows nothing.
                if (loc.min_level > 0)
                {
                    var level = new Label($"Ур. {loc.min_level}+");
                    level.AddToClassList("location-badge");
                    meta.Add(level);
                }

                var players = new Label($"До {loc.max_players} игроков");
                players.AddToClassList("location-badge");
                meta.Add(players);

                info.Add(meta);
                card.Add(info);

                if (loc.is_available)
                {
                    var captured = loc;
                    card.RegisterCallback<ClickEvent>(_ =>
                    {
                        SelectLocation(captured, card);
                    });
                }

                locationList.Add(card);
            }
        }

        private void SelectLocation(GameLocationInfo loc, VisualElement card)
        {
            // Removes "selected" from every card in the list before marking the clicked one, so at
            // most one card is highlighted.
            var allCards = locationList.Query<VisualElement>(className: "location-card");
            allCards.ForEach(c => c.RemoveFromClassList("selected"));
            card.AddToClassList("selected");
            selectedLocation = loc;
            Logger.Debug($"Выбрана локация: {loc.name} ({loc.slug})", TAG);
        }

        private void RenderLoadouts()
        {
            // With no loadouts a single placeholder is shown; OnRaidClicked then sends no
            // loadout_id because the array is empty.
            if (loadouts == null || loadouts.Length == 0)
            {
                loadoutDropdown.choices = new List<string> { "Без снаряжения" };
                loadoutDropdown.index = 0;
                return;
            }

            var choices = new List<string>();
            foreach (var l in loadouts)
                choices.Add(l.name);

            loadoutDropdown.choices = choices;
            // Preselects the first loadout, matching loadouts[0].
            loadoutDropdown.index = 0;
        }

        private async Task OnRaidClicked()
        {
            // While queued, the same button cancels the queue instead of queueing again.
            if (isProcessing)
            {
                await CancelQueue();
                return;
            }

            if (selectedLocation == null)
            {
                SetStatus("Выберите локацию");
                return;
            }

            // Set before the first await, so a second click while the queue request is still
            // pending takes the cancel branch above.
            isProcessing = true;
            SetStatus("Встаём в очередь...");

            try
            {
                object body;
                // Range check on the dropdown index: with two loadouts, an index of 2 or -1 falls
                // back to the body with only the slug.
                if (loadouts != null && loadouts.Length > 0 && loadoutDropdown.index >= 0 && loadoutDropdown.index < loadouts.Length)
                {
                    body = new { location_slug = selectedLocation.slug, loadout_id = loadouts[loadoutDropdown.index].id };
                }
                else
                {
                    body = new { location_slug = selectedLocation.slug };
                }

                var resp = await metaserverService.PostAsync("/matchmaking/queue", body);
                if (!resp.Success)
                {
                    SetStatus("Ошибка: " + resp.Error);
                    isProcessing = false;
                    return;
                }

                // The button switches to the cancel label only after the server accepts the queue
                // request.
                btnRaid.text = "Отмена";
                btnRaid.SetEnabled(true);
                SetStatus("В очереди... Ожидание игроков");

                // The poll loop is started without awaiting it, so this handler returns while
                // polling goes on.
                _ = PollMatchmakingStatus();
            }
            catch (Exception ex)
            {
                SetStatus("Ошибка: " + ex.Message);
                isProcessing = false;
            }
        }

        private async Task PollMatchmakingStatus()
        {
            int pollCount = 0;
            int generation = ++pollGeneration;
            // Sixty polls two seconds apart give about 120 seconds, the two minutes named in the
            // timeout warning.
            const int maxPolls = 60;

            // Clearing isProcessing (cancel or back) stops the loop on its next check, up to one
            // delay later; once a newer loop has started, it stops before reading its reply.
            while (isProcessing && pollCount < maxPolls)
            {
                await AsyncDelay.Seconds(2);
                pollCount++;

                var resp = await metaserverService.GetAsync("/matchmaking/status");
                // Checked after the request returns, because a cancel and re-queue during the
                // await starts a newer loop.
                if (generation != pollGeneration) return;
                // A failed status request still counts toward the sixty-poll limit.
                if (!resp.Success) continue;

                var wrapper = JsonConvert.DeserializeObject<MatchmakingStatusWrapper>(resp.RawJson);
                var mmStatus = wrapper?.data;

                if (mmStatus != null)
                {
                    // Any other status string falls through, and the loop polls again.
                    switch (mmStatus.status)
                    {
                        case "ready":
                            SetStatus("Матч найден! Подключаемся...");
                            await AcceptAndJoin();
                            return;

                        case "not_queued":
                            SetStatus("Вышли из очереди");
                            isProcessing = false;
                            return;

                        case "queued":
                            // Elapsed time is estimated from the poll count alone, e.g. the 5th
                            // poll shows 10 seconds, and ignores request time.
                            int elapsed = pollCount * 2;
                            SetStatus($"В очереди... ({elapsed}с)");
                            break;
                    }
                }
            }

            // Runs when the count reached the limit; CancelQueue clears the flag and its status
            // text is then replaced with the timeout message.
            if (pollCount >= maxPolls)
            {
                Logger.Warning("Таймаут очереди (2 мин)", TAG);
                await CancelQueue();
                SetStatus("Таймаут. Попробуйте ещё раз");
            }
        }

        private async Task AcceptAndJoin()
        {
            try
            {
                var resp = await metaserverService.PostAsync("/matchmaking/accept", null);
                if (!resp.Success)
                {
                    SetStatus("Ошибка accept: " + resp.Error);
                    isProcessing = false;
                    return;
                }

                var acceptWrapper = JsonConvert.DeserializeObject<AcceptMatchWrapper>(resp.RawJson);
                // The match id is required; a missing or empty one stops the flow and clears the
                // flag.
                var matchId = acceptWrapper?.data?.nakama_match_id;

                if (string.IsNullOrEmpty(matchId))
                {
                    SetStatus("Нет match_id от сервера");
                    isProcessing = false;
                    return;
                }

                Dictionary<string, string> sessionData = null;
                // Session data is sent only when a token came back; a missing session id becomes
                // an empty string.
                if (!string.IsNullOrEmpty(acceptWrapper?.data?.session_token))
                {
                    sessionData = new Dictionary<string, string>
                    {
                        { "session_token", acceptWrapper.data.session_token },
                        { "session_id", acceptWrapper.data.session_id ?? "" }
                    };
                }

                Logger.Info($"Подключаемся к матчу: {matchId}", TAG);
                // sessionData is null when the accept reply had no session token.
                var joined = await matchmakingService.JoinMatchAsync(matchId, sessionData);

                if (joined)
                {
                    OnRaidStarted?.Invoke();
                    await LoadMapAndTransition();
                }
                else
                {
                    SetStatus("Не удалось подключиться к матчу");
                    isProcessing = false;
                }
            }
            catch (Exception ex)
            {
                SetStatus("Ошибка: " + ex.Message);
                isProcessing = false;
            }
        }

        private async Task LoadMapAndTransition()
        {
            // Null when no location is selected; the slug is passed to the map loader as is.
            string locationSlug = selectedLocation?.slug;

            if (mapLoaderService != null && mapLoaderService.IsMapAvailable(locationSlug))
            {
                Logger.Info($"Загружаем карту из AssetBundle: {locationSlug}", TAG);

                var loadingGO = new GameObject("LoadingScreen");
                var loadingScreen = loadingGO.AddComponent<LoadingScreen.LoadingScreenController>();
                // Keeps the loading screen alive through the scene load below, so it can report
                // map download progress in the new scene.
                UnityEngine.Object.DontDestroyOnLoad(loadingGO);

                await Task.Yield();

                loadingScreen.SetStatus("Загрузка сцены...");
                loadingScreen.SetProgress(0f);

                // The Field scene is loaded first in both branches; the downloaded map is then
                // loaded alongside it.
                SceneManager.LoadScene("Field");
                await Task.Yield();

                loadingScreen.SetProgress(0.1f);
                loadingScreen.SetStatus("Скачивание карты...");

                var loadedGO = await mapLoaderService.LoadMapAsync(locationSlug, (progress) =>
                {
                    // Download progress is mapped into 0.1–0.8, e.g. 0.5 gives 0.45; preparation
                    // then jumps to 0.85.
                    loadingScreen.SetProgress(0.1f + progress * 0.7f);
                });

                if (loadedGO != null)
                {
                    loadingScreen.SetStatus("Подготовка карты...");
                    loadingScreen.SetProgress(0.85f);

                    // Deactivates the scene's own object named "Field", when present, so the
                    // downloaded map is shown without it.
                    var builtInField = GameObject.Find("Field");
                    if (builtInField != null)
                    {
                        builtInField.SetActive(false);
                    }

                    await Task.Yield();

                    loadingScreen.SetStatus("Готово");
                    loadingScreen.SetProgress(1f);

                    await Task.Yield();
                    UnityEngine.Object.Destroy(loadingGO);

                    Logger.Info($"Карта '{locationSlug}' загружена из AssetBundle", TAG);
                }
                else
                {
                    // On a failed download the loading screen is removed and the Field scene
                    // already loaded keeps its built-in map.
                    UnityEngine.Object.Destroy(loadingGO);
                    Logger.Warning($"Не удалось загрузить AB для '{locationSlug}', используем встроенную карту", TAG);
                }
            }
            else
            {
                Logger.Debug($"AB не доступен для '{locationSlug}', загружаем встроенную карту", TAG);
                SceneManager.LoadScene("Field");
            }
        }

        private void OnBackClicked()
        {
            // While queued, Back cancels the queue instead of leaving; the cancel Task is not
            // awaited.
            if (isProcessing) { CancelQueue(); return; }
            SceneManager.LoadScene("MainMenu");
        }

        private async Task CancelQueue()
        {
            SetStatus("Отмена...");
            var resp = await metaserverService.PostAsync("/matchmaking/cancel", null);
            // The flag is cleared even if the cancel request fails; the failure is shown.
            isProcessing = false;
            SetStatus(resp.Success ? "" : "Ошибка: " + resp.Error);
            Logger.Debug("Очередь отменена", TAG);
        }

        private void SetStatus(string text)
        {
            // The null check lets status calls do nothing while the label is missing from the
            // layout or not looked up yet.
            if (statusLabel != null) statusLabel.text = text;
        }

        /// <summary>
        /// These wrappers match the {"data": ...} envelope of the replies, whose payload is read
        /// from data.
        /// </summary>
        [Serializable]
        private class MatchmakingStatusWrapper
        {
            public MatchmakingStatus data;
        }

        [Serializable]
        private class AcceptMatchWrapper
        {
            public AcceptMatchResponse data;
        }
    }
}
