/*
 * Builds the raid modal from a UXML resource each time the object is enabled, fills it with map
 * cards from SetMaps and keeps at most one card highlighted as the selection. Show and Close only
 * toggle the GameObject, so every Show rebuilds the tree, looks up the elements again and binds
 * fresh handlers. Maps and the online count are therefore set after Show, since enabling replaces
 * the elements they were written to. Starting a raid does no network work here: it raises
 * OnRaidStarted with the selected slug and closes the modal.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Common.Logging;
using Reflex.Attributes;
using Interfaces;
using Models;
using Newtonsoft.Json;
using Logger = Common.Logging.Logger;

namespace Ui.Raid
{
    /// <summary>
    /// Контроллер модалки рейда (карточки карт, онлайн).
    /// </summary>
    [RequireComponent(typeof(UIDocument))]
    public class RaidModalController : MonoBehaviour
    {
        private const string TAG = "RaidModal";

        [Inject] private IMetaserverService metaserverService;
        [Inject] private IMatchmakingService matchmakingService;

        public event Action<string> OnRaidStarted; // argument = map slug

        private VisualElement root;
        private VisualElement mapList;
        private readonly Dictionary<string, VisualElement> mapCards = new Dictionary<string, VisualElement>();
        private Label raidMode;
        private Label raidOnline;
        private VisualElement btnStart;
        private VisualElement btnCancel;
        private Label closeBtn;
        private string selectedMapSlug;

        private void OnEnable()
        {
            var doc = GetComponent<UIDocument>();
            if (doc.panelSettings == null)
            {
                // Fills in panel settings only when none are assigned, and assigns the load result
                // even when it is null.
                doc.panelSettings = Resources.Load<PanelSettings>("UI/PanelSettings");
            }
            var asset = Resources.Load<VisualTreeAsset>("UI/RaidModal");
            if (asset == null)
            {
                Logger.Error("RaidModal.uxml not found", TAG);
                return;
            }
            doc.visualTreeAsset = asset;
            // The root is read at once here, with no one-frame delay, and the queries below use it
            // straight away.
            root = doc.rootVisualElement;
            // The rebuilt tree has no map cards, so the cards and selection of an earlier SetMaps
            // go with them.
            mapCards.Clear();
            selectedMapSlug = null;

            QueryElements();
            BindEvents();
        }

        private void QueryElements()
        {
            mapList = root.Q("map-list");
            raidMode = root.Q<Label>("raid-mode");
            raidOnline = root.Q<Label>("raid-online");
            btnStart = root.Q("btn-raid-start");
            btnCancel = root.Q("btn-raid-cancel");
            closeBtn = root.Q<Label>("raid-close");
        }

        private void BindEvents()
        {
            // The close label, the cancel button and a backdrop click all just deactivate the
            // object.
            closeBtn?.RegisterCallback<ClickEvent>(_ => Close());
            btnCancel?.RegisterCallback<ClickEvent>(_ => Close());
            btnStart?.RegisterCallback<ClickEvent>(_ => OnStartRaid());

            var backdrop = root.Q("raid-backdrop");
            backdrop?.RegisterCallback<ClickEvent>(evt =>
            {
                // Checking the target means clicks that bubble up from elements inside the
                // backdrop do not close the modal.
                if (evt.target == backdrop) Close();
            });
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }

        // ================================================================
        // Data
        // ================================================================

        /// <summary>
        /// Установить количество онлайн игроков.
        /// </summary>
        public void SetOnlinePlayers(int count)
        {
            if (raidOnline != null)
                raidOnline.text = $"Онлайн: {count}";
        }

        /// <summary>
        /// Заполнить список карт для рейда.
        /// </summary>
        public void SetMaps(List<RaidMapInfo> maps)
        {
            // Does nothing before OnEnable has found the list or when the layout has no "map-list"
            // element.
            if (mapList == null) return;

            mapList.Clear();
            mapCards.Clear();
            selectedMapSlug = null;

            foreach (var map in maps)
            {
                var card = CreateMapCard(map);
                mapList.Add(card);
                // With a repeated slug the later card replaces the earlier one in the dictionary,
                // so clicking either card highlights the later one.
                mapCards[map.slug] = card;
            }

            // The first map is preselected; an empty list leaves no selection, and OnStartRaid
            // then only logs a warning.
            if (maps.Count > 0)
                SelectMap(maps[0].slug);
        }

        private VisualElement CreateMapCard(RaidMapInfo map)
        {
            var card = new VisualElement();
            card.name = $"map-{map.slug}";
            card.AddToClassList("raid-map-card");

            // Preview image
            var preview = new VisualElement();
            preview.AddToClassList("raid-map-preview");
            card.Add(preview);

            // Info
            var info = new VisualElement();
            info.AddToClassList("raid-map-info");

            var nameLabel = new Label(map.name);
            nameLabel.AddToClassList("raid-map-name");
            info.Add(nameLabel);

            var badges = new VisualElement();
            badges.AddToClassList("raid-map-badges");

            var badge = new VisualElement();
            badge.AddToClassList("raid-difficulty-badge");
            // Any difficulty other than "easy" or "hard", null included, gets the medium badge and
            // gold text.
            badge.AddToClassList(map.difficulty switch
            {
                "easy" => "raid-difficulty-easy",
                "hard" => "raid-difficulty-hard",
                _ => "raid-difficulty-medium"
            });

            var difficultyText = new Label(map.difficultyLabel);
            difficultyText.AddToClassList("raid-difficulty-text");
            difficultyText.AddToClassList(map.difficulty switch
            {
                "easy" => "color-green",
                "hard" => "color-red",
                _ => "color-gold"
            });
            badge.Add(difficultyText);
            badges.Add(badge);

            var statsLabel = new Label($"👥 {map.players}  ⏱ {map.time}");
            statsLabel.AddToClassList("raid-map-stats");
            badges.Add(statsLabel);

            info.Add(badges);

            var rewards = new Label($"💰 {map.rewards}");
            rewards.AddToClassList("raid-map-rewards");
            info.Add(rewards);

            card.Add(info);

            card.RegisterCallback<ClickEvent>(_ => SelectMap(map.slug));
            return card;
        }

        private void SelectMap(string slug)
        {
            // Removes the highlight from the previously selected card, if it is still in the
            // dictionary.
            if (!string.IsNullOrEmpty(selectedMapSlug) && mapCards.TryGetValue(selectedMapSlug, out var prev))
                prev.RemoveFromClassList("raid-map-card-selected");

            selectedMapSlug = slug;
            // An unknown slug still becomes the selection but leaves no card highlighted.
            if (mapCards.TryGetValue(slug, out var card))
                card.AddToClassList("raid-map-card-selected");
        }

        private void OnStartRaid()
        {
            if (string.IsNullOrEmpty(selectedMapSlug))
            {
                Logger.Warning("Карта не выбрана", TAG);
                return;
            }

            Logger.Info($"Начинаем рейд: {selectedMapSlug}", TAG);
            OnRaidStarted?.Invoke(selectedMapSlug);
            // Closing deactivates the object, so the next Show rebuilds the modal and clears this
            // selection.
            Close();
        }

        /// <summary>
        /// Display data for one card; players, time and rewards are shown as given, with no
        /// parsing.
        /// </summary>
        public struct RaidMapInfo
        {
            public string slug;
            public string name;
            public string difficulty; // "easy" | "medium" | "hard"
            public string difficultyLabel;
            public string players;
            public string time;
            public string rewards;
        }
    }
}
