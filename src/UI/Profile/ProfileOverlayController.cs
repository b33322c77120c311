/*
 * Shows a player profile overlay built with UI Toolkit. Each time the GameObject is enabled,
 * OnEnable makes sure panel settings exist, assigns the profile layout, looks up the named
 * elements, applies a background, wires the close handlers and fills the view with placeholder
 * values. Callers then push real values through the public setters, and those must come after
 * Show, because enabling resets the view. Closing deactivates the GameObject and raises OnClosed.
 */
using System;
using System.Collections.Generic;
using Common.Logging;
using Reflex.Attributes;
using UnityEngine;
using UnityEngine.UIElements;
using Logger = Common.Logging.Logger;

namespace Ui.Profile
{
    [RequireComponent(typeof(UIDocument))]
    public class ProfileOverlayController : MonoBehaviour
    {
        private const string TAG = "ProfileOverlay";

        /// <summary>
        /// Filled by Reflex injection. It can be null, and SetupBackground then falls back to the
        /// Resources texture.
        /// </summary>
        [Inject] private Interfaces.IThemeService themeService;

        private VisualElement root;
        private VisualElement profileBg;
        private Label closeBtn;
        private Label usernameLabel;
        private Label levelText;
        private Label levelXp;
        private VisualElement levelBarFill;
        private VisualElement statsGrid;
        private Label infoRegistered;
        private VisualElement raidsList;

        /// <summary>
        /// Raised by Close after the GameObject is deactivated, whether the close came from the
        /// close label, the backdrop or a direct call.
        /// </summary>
        public event Action OnClosed;

        private void OnEnable()
        {
            var doc = GetComponent<UIDocument>();

            // Panel settings are assigned only when the document has none, so settings made in the
            // scene are kept.
            if (doc.panelSettings == null)
                doc.panelSettings = Resources.Load<PanelSettings>("UI/PanelSettings");

            var uxml = Resources.Load<VisualTreeAsset>("UI/ProfileOverlay");
            // If the layout is missing, the method stops before querying. The element fields then
            // keep whatever they held before, which is null on the first enable, and the setters
            // do nothing.
            if (uxml == null)
            {
                Logger.Error("ProfileOverlay.uxml not found", TAG);
                return;
            }
            doc.visualTreeAsset = uxml;

            root = doc.rootVisualElement;
            QueryElements();
            SetupBackground();
            BindEvents();
            // Placeholders are applied on every enable, so data pushed before Show is overwritten
            // when Show activates the object.
            LoadPlaceholderData();
        }

        private void QueryElements()
        {
            profileBg = root.Q("profile-bg");
            closeBtn = root.Q<Label>("profile-close");
            usernameLabel = root.Q<Label>("username");
            levelText = root.Q<Label>("level-text");
            levelXp = root.Q<Label>("level-xp");
            levelBarFill = root.Q("level-bar-fill");
            statsGrid = root.Q("stats-grid");
            infoRegistered = root.Q<Label>("info-registered");
            raidsList = root.Q("raids-list");
        }

        private void SetupBackground()
        {
            if (profileBg == null) return;

            if (themeService != null && themeService.IsLoaded)
            {
                var bg = themeService.GetBackground("profile");
                if (bg != null)
                {
                    profileBg.style.backgroundImage = new StyleBackground(bg);
                    return;
                }
            }

            var texture = Resources.Load<Texture2D>("UI/Backgrounds/profile_bg");
            if (texture != null)
                profileBg.style.backgroundImage = new StyleBackground(texture);
        }

        private void BindEvents()
        {
            // The close control is a Label, so a ClickEvent callback does the work of a button
            // click.
            closeBtn?.RegisterCallback<ClickEvent>(_ => Close());

            var backdrop = root.Q("profile-backdrop");
            backdrop?.RegisterCallback<ClickEvent>(evt =>
            {
                // Only clicks that land on the backdrop itself close the overlay. Clicks inside
                // the panel bubble up with a different target and are ignored.
                if (evt.target == backdrop)
                    Close();
            });
        }

        public void Show()
        {
            // Activating the GameObject runs OnEnable again, which reloads the layout and resets
            // every field to its placeholder.
            gameObject.SetActive(true);
        }

        public void Close()
        {
            // The object is deactivated before the event fires, so handlers already see the
            // overlay as hidden.
            gameObject.SetActive(false);
            OnClosed?.Invoke();
        }

        public void SetUsername(string name)
        {
            if (usernameLabel != null) usernameLabel.text = name;
        }

        public void SetLevel(int level, int currentXp, int maxXp)
        {
            if (levelText != null) levelText.text = $"Уровень {level}";
            // N0 adds group separators for the current culture and drops decimals, so 12500 shows
            // as 12,500 under an English culture.
            if (levelXp != null) levelXp.text = $"{currentXp:N0} / {maxXp:N0} XP";
            if (levelBarFill != null)
            {
                // Guarding maxXp avoids a division by zero, so a zero or negative maxXp gives an
                // empty bar. For example, 250 of 1000 XP gives a 25% width.
                float percent = maxXp > 0 ? (float)currentXp / maxXp * 100f : 0f;
                levelBarFill.style.width = new StyleLength(new Length(percent, LengthUnit.Percent));
            }
        }

        public void SetRegisteredDate(string date)
        {
            if (infoRegistered != null) infoRegistered.text = date;
        }

        public void SetStats(List<ProfileStat> stats)
        {
            if (statsGrid == null) return;
            // Clearing first means each call replaces the cards instead of adding to them. An
            // empty list leaves the grid empty, and stats must not be null.
            statsGrid.Clear();

            foreach (var stat in stats)
            {
                var card = new VisualElement();
                card.AddToClassList("profile-stat");

                var val = new Label(stat.value);
                val.AddToClassList("profile-stat-value");
                // The color is set inline on the value label, so it overrides any color the
                // stylesheet gives profile-stat-value.
                val.style.color = new StyleColor(stat.color);
                card.Add(val);

                var lbl = new Label(stat.label);
                lbl.AddToClassList("profile-stat-label");
                card.Add(lbl);

                statsGrid.Add(card);
            }
        }

        public void SetRecentRaids(List<RaidEntry> raids)
        {
            if (raidsList == null) return;
            // Like SetStats, each call replaces all rows, and raids must not be null.
            raidsList.Clear();

            foreach (var raid in raids)
            {
                var row = new VisualElement();
                row.AddToClassList("profile-raid-row");

                var left = new VisualElement();
                left.AddToClassList("profile-raid-left");

                var loc = new Label(raid.location);
                loc.AddToClassList("profile-raid-loc");
                left.Add(loc);

                var result = new Label(raid.result);
                result.AddToClassList("profile-raid-result");
                // The entry's colorClass is added as an extra class, exactly as given, so the
                // stylesheet can style each result on its own.
                result.AddToClassList(raid.colorClass);
                left.Add(result);

                row.Add(left);

                var xpLabel = new Label(raid.xp);
                xpLabel.AddToClassList("profile-raid-xp");
                row.Add(xpLabel);

                raidsList.Add(row);
            }
        }

        private void LoadPlaceholderData()
        {
            SetUsername("Игрок");
            // Level 1 with 0 of 1000 XP gives an empty bar and the text 0 / 1,000 XP; the
            // separator depends on the culture.
            SetLevel(1, 0, 1000);
            SetRegisteredDate("—");

            SetStats(new List<ProfileStat>
            {
                new ProfileStat { value = "0", label = "Рейдов", color = new Color(0.855f, 0.647f, 0.125f) },
                new ProfileStat { value = "0%", label = "Выживаемость", color = new Color(0.376f, 0.718f, 0.424f) },
                new ProfileStat { value = "0", label = "K/D", color = new Color(0.769f, 0.306f, 0.306f) },
                new ProfileStat { value = "0ч", label = "Время в игре", color = new Color(0.357f, 0.608f, 0.835f) },
                new ProfileStat { value = "0", label = "Убийств", color = new Color(0.769f, 0.306f, 0.306f) },
            });

            // An empty list clears any raid rows left from an earlier enable.
            SetRecentRaids(new List<RaidEntry>());
        }

        /// <summary>
        /// Holds the data for one stat card: value is the main text, label is its caption, and
        /// color tints the value text.
        /// </summary>
        public struct ProfileStat
        {
            public string value;
            public string label;
            public Color color;
        }

        /// <summary>
        /// All fields are preformatted strings that SetRecentRaids puts into labels unchanged.
        /// </summary>
        public struct RaidEntry
        {
            public string location;
            public string result;
            public string xp;
            public string colorClass;
        }
    }
}
