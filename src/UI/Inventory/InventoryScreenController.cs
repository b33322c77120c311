/*
 * Drives an inventory screen whose layout comes from a UXML asset loaded from Resources each time
 * the component is enabled. OnEnable makes sure panel settings exist, caches named elements, sets
 * the silhouette image, wires slot and close clicks, and starts with the empty detail state.
 * Clicking a slot moves the selection highlight and fills the detail panel; pockets appear only
 * for jacket, pants and backpack. Public setters fill slots, weight, properties, pockets and a
 * container grid through the cached elements, so they rely on OnEnable having run; SetSlotItem
 * also reads root directly.
 */
using System.Collections.Generic;
using Common.Logging;
using Interfaces;
using Reflex.Attributes;
using UnityEngine;
using UnityEngine.UIElements;
using Logger = Common.Logging.Logger;

namespace Ui.Inventory
{
    /// <summary>
    /// Guarantees a UIDocument sits on the same GameObject, so GetComponent in OnEnable finds one.
    /// </summary>
    [RequireComponent(typeof(UIDocument))]
    public class InventoryScreenController : MonoBehaviour
    {
        private const string TAG = "InventoryScreen";

        /// <summary>
        /// Injected by Reflex and may be null; SetupSilhouette checks it and falls back to a
        /// Resources texture.
        /// </summary>
        [Inject] private IThemeService themeService;

        /// <summary>
        /// Each name maps to an element "slot-{name}" and an item label "slot-{name}-item";
        /// SetSlotItem and GetSlotItemName use the same pattern.
        /// </summary>
        private readonly string[] equipmentSlotNames = { "hat", "weapon", "jacket", "pants", "backpack", "shoes" };
        /// <summary>
        /// Keys are the six equipment names plus "special-0" to "special-2", added only when the
        /// element exists, so a missing element gets no click handler and cannot be selected.
        /// </summary>
        private readonly Dictionary<string, VisualElement> slotElements = new();

        private VisualElement root;
        private VisualElement silhouette;
        private VisualElement detailPanel;
        private VisualElement detailContent;
        private Label detailEmpty;
        private Label detailName;
        private Label detailRarity;
        private Label detailIconEmoji;
        private VisualElement propsList;
        private Label pocketsTitle;
        private VisualElement pocketsRow;
        private VisualElement containerPanel;
        private VisualElement containerGrid;
        private Label containerTitle;
        private Label containerTakeAll;
        private Label weightText;
        /// <summary>
        /// Key of the slot that currently carries the inv-slot-selected class; null until the first
        /// click.
        /// </summary>
        private string selectedSlot;

        private void OnEnable()
        {
            UIDocument doc = GetComponent<UIDocument>();

            // Panel settings are loaded only when none are assigned; if loading fails, the method
            // returns before any query, leaving root null.
            if (doc.panelSettings == null)
            {
                PanelSettings ps = Resources.Load<PanelSettings>("UI/PanelSettings");
                if (ps == null) { Logger.Error("PanelSettings not found", TAG); return; }
                doc.panelSettings = ps;
            }

            VisualTreeAsset uxml = Resources.Load<VisualTreeAsset>("UI/InventoryScreen");
            if (uxml == null) { Logger.Error("InventoryScreen.uxml not found", TAG); return; }
            doc.visualTreeAsset = uxml;

            root = doc.rootVisualElement;
            // QueryElements must come first, because the later steps read the cached fields and
            // slotElements it fills.
            QueryElements();
            SetupSilhouette();
            BindSlotClicks();
            BindCloseButton();
            ClearDetail();
        }

        private void BindCloseButton()
        {
            Button closeBtn = root.Q<Button>("inv-close-btn");
            // A layout without this button is tolerated; the screen then closes only through Hide
            // or Toggle.
            if (closeBtn != null) closeBtn.clicked += Hide;
        }

        private void QueryElements()
        {
            // Q returns null for a missing name, which is why later code checks each field before
            // use.
            silhouette = root.Q("silhouette");
            detailPanel = root.Q("detail-panel");
            detailContent = root.Q("detail-content");
            detailEmpty = root.Q<Label>("detail-empty");
            detailName = root.Q<Label>("detail-name");
            detailRarity = root.Q<Label>("detail-rarity");
            detailIconEmoji = root.Q<Label>("detail-icon-emoji");
            propsList = root.Q("props-list");
            pocketsTitle = root.Q<Label>("pockets-title");
            pocketsRow = root.Q("pockets-row");
            containerPanel = root.Q("container-panel");
            containerGrid = root.Q("container-grid");
            containerTitle = root.Q<Label>("container-title");
            containerTakeAll = root.Q<Label>("container-take-all");
            weightText = root.Q<Label>("weight-text");

            foreach (string slotName in equipmentSlotNames)
            {
                VisualElement el = root.Q($"slot-{slotName}");
                if (el != null) slotElements[slotName] = el;
            }

            // Special slots are numbered 0 to 2, matching the names SetSpecialSlot builds from its
            // index.
            for (int i = 0; i < 3; i++)
            {
                VisualElement el = root.Q($"slot-special-{i}");
                if (el != null) slotElements[$"special-{i}"] = el;
            }
        }

        private void SetupSilhouette()
        {
            if (silhouette == null) return;

            // The theme texture wins only when the service is present, loaded and has the image;
            // otherwise the Resources copy is used, and if both are missing the style is left
            // unchanged.
            if (themeService != null && themeService.IsLoaded)
            {
                Texture2D bg = themeService.GetBackground("character_silhouette");
                if (bg != null)
                {
                    silhouette.style.backgroundImage = new StyleBackground(bg);
                    return;
                }
            }

            Texture2D fallback = Resources.Load<Texture2D>("UI/Backgrounds/character_silhouette");
            if (fallback != null)
                silhouette.style.backgroundImage = new StyleBackground(fallback);
        }

        private void BindSlotClicks()
        {
            foreach (KeyValuePair<string, VisualElement> kvp in slotElements)
            {
                string slotName = kvp.Key;
                // Each closure captures the key of its own entry, so a click reports the slot it
                // was registered on.
                kvp.Value.RegisterCallback<ClickEvent>(_ => OnSlotClicked(slotName));
            }
        }

        public void Show() => gameObject.SetActive(true);
        public void Hide() => gameObject.SetActive(false);

        /// <summary>
        /// Uses activeSelf, so it flips this object's own flag even when a parent is inactive.
        /// </summary>
        public void Toggle()
        {
            if (gameObject.activeSelf) Hide();
            else Show();
        }

        public void SetWeight(float current, float max)
        {
            // The "0.#" format keeps at most one decimal and drops a trailing zero, so 12.34 and
            // 40 give "12.3 / 40".
            if (weightText != null)
                weightText.text = $"Вес: {current:0.#} / {max:0.#} кг";
        }

        public void SetSlotItem(string slotName, string emoji, string itemName)
        {
            // The item label is searched across the whole tree by name, while the emoji label is
            // found by class inside the cached slot element.
            Label itemLabel = root.Q<Label>($"slot-{slotName}-item");
            if (itemLabel != null) itemLabel.text = itemName;

            if (slotElements.TryGetValue(slotName, out VisualElement slot))
            {
                Label emojiLabel = slot.Q<Label>(className: "inv-slot-emoji");
                if (emojiLabel != null) emojiLabel.text = emoji;
            }
        }

        public void SetSpecialSlot(int index, string emoji, string label)
        {
            // If the special slot is absent, the null-conditional chain yields null and the emoji
            // step is skipped.
            Label emojiLabel = root.Q($"slot-special-{index}")?.Q<Label>(className: "inv-slot-mini-emoji");
            if (emojiLabel != null) emojiLabel.text = emoji;

            Label itemLabel = root.Q<Label>($"slot-special-{index}-item");
            if (itemLabel != null) itemLabel.text = label;
        }

        private void OnSlotClicked(string slotName)
        {
            // The previous slot loses its highlight before the new one gains it, so at most one
            // slot is marked; clicking the same slot twice removes and re-adds the class.
            if (!string.IsNullOrEmpty(selectedSlot) && slotElements.TryGetValue(selectedSlot, out VisualElement prev))
                prev.RemoveFromClassList("inv-slot-selected");

            selectedSlot = slotName;
            if (slotElements.TryGetValue(slotName, out VisualElement current))
                current.AddToClassList("inv-slot-selected");

            ShowDetail(slotName);
        }

        private void ShowDetail(string slotName)
        {
            // Swaps the empty-state text for the detail content; ClearDetail does the reverse.
            detailEmpty?.EnableInClassList("hidden", true);
            detailContent?.EnableInClassList("hidden", false);

            if (detailIconEmoji != null) detailIconEmoji.text = GetSlotEmoji(slotName);
            // The name is read back from the slot's item label, so it reflects the last
            // SetSlotItem call.
            if (detailName != null) detailName.text = GetSlotItemName(slotName);
            if (detailRarity != null) detailRarity.text = "Обычный";

            // Every slot shows this same fixed set of property rows.
            Dictionary<string, string> props = new()
            {
                { "Состояние", "78%" },
                { "Защита", "+5" },
                { "Вес", "1.2 кг" },
            };
            SetProperties(props);

            bool isContainer = slotName == "pants" || slotName == "jacket" || slotName == "backpack";
            // For non-container slots, the element that holds the pockets row is hidden.
            pocketsRow?.parent?.EnableInClassList("hidden", !isContainer);

            if (isContainer)
            {
                // The second entry starts with an em dash, so SetPockets gives it the empty style.
                string[] pocketItems = { "🩹 Бинт x2", "— Пусто" };
                SetPockets(pocketItems);
            }
        }

        /// <summary>
        /// Rows are rebuilt from scratch on each call in the dictionary's enumeration order; an
        /// empty dictionary leaves the list empty.
        /// </summary>
        public void SetProperties(Dictionary<string, string> props)
        {
            if (propsList == null) return;
            propsList.Clear();

            foreach (KeyValuePair<string, string> kvp in props)
            {
                VisualElement row = new();
                row.AddToClassList("inv-prop-row");

                Label key = new(kvp.Key);
                key.AddToClassList("inv-prop-label");
                row.Add(key);

                Label val = new(kvp.Value);
                val.AddToClassList("inv-prop-value");
                row.Add(val);

                propsList.Add(row);
            }
        }

        /// <summary>
        /// items must not be null, because both Length and the loop read it.
        /// </summary>
        public void SetPockets(string[] items)
        {
            if (pocketsRow == null) return;
            pocketsRow.Clear();

            if (pocketsTitle != null)
                pocketsTitle.text = $"Карманы ({items.Length} слота)";

            foreach (string item in items)
            {
                VisualElement slot = new();
                slot.AddToClassList("inv-pocket-slot");

                Label label = new(item);
                // Entries beginning with an em dash get the empty-pocket style; all others get the
                // normal text style.
                label.AddToClassList(item.StartsWith("—") ? "inv-pocket-text-empty" : "inv-pocket-text");
                slot.Add(label);

                pocketsRow.Add(slot);
            }
        }

        private void ClearDetail()
        {
            detailEmpty?.EnableInClassList("hidden", false);
            detailContent?.EnableInClassList("hidden", true);
        }

        public void ShowContainer(string title, ContainerItem[] items)
        {
            // The panel is shown and titled even when the grid is missing; a null items array
            // would throw in the loop.
            containerPanel?.EnableInClassList("hidden", false);
            if (containerTitle != null) containerTitle.text = $"📦 {title}";
            if (containerGrid == null) return;

            containerGrid.Clear();
            foreach (ContainerItem item in items)
            {
                VisualElement slot = new();
                slot.AddToClassList("inv-container-slot");

                VisualElement icon = new();
                icon.AddToClassList("inv-container-slot-icon");
                slot.Add(icon);

                // Unfilled entries show fixed text, get the empty style and receive no click
                // handler.
                Label label = new(item.filled ? item.name : "Пусто");
                label.AddToClassList(item.filled ? "inv-container-slot-text" : "inv-container-slot-empty");
                slot.Add(label);

                if (item.filled)
                    slot.RegisterCallback<ClickEvent>(_ => Logger.Debug($"Взять: {item.name}", TAG));

                containerGrid.Add(slot);
            }
        }

        public void HideContainer() => containerPanel?.EnableInClassList("hidden", true);

        /// <summary>
        /// Exact names are matched first, then any name starting with "special" gets a star, and
        /// anything else gets "?".
        /// </summary>
        private string GetSlotEmoji(string slotName) => slotName switch
        {
            "hat" => "🧢",
            "weapon" => "🪓",
            "jacket" => "🧥",
            "pants" => "👖",
            "backpack" => "🎒",
            "shoes" => "🥾",
            _ when slotName.StartsWith("special") => "★",
            _ => "?"
        };

        private string GetSlotItemName(string slotName)
        {
            Label itemLabel = root.Q<Label>($"slot-{slotName}-item");
            // The fallback text is used when no item label exists for the slot.
            return itemLabel?.text ?? "Пусто";
        }

        /// <summary>
        /// The filled flag chooses the slot's text, its style class and whether ShowContainer
        /// registers a click handler.
        /// </summary>
        public struct ContainerItem
        {
            public string name;
            public bool filled;
        }
    }
}
