/*
 * Fills a list row's text fields from one config item and keeps the item so it can be read back
 * later.
 */
using TMPro;
using UnityEngine;

namespace Ui.DisplayData
{
    using Configs;

    public class ConfigItemDisplay : MonoBehaviour
    {
        [Header("UI Components")]
        [SerializeField] private TextMeshProUGUI idText;
        [SerializeField] private TextMeshProUGUI priceText;
        [SerializeField] private TextMeshProUGUI priceTypeText;
        [SerializeField] private TextMeshProUGUI rewardCountText;
        [SerializeField] private TextMeshProUGUI rewardTypeText;
        [SerializeField] private TextMeshProUGUI summaryText;

        private ConfigItem currentItem;

        /// <summary>
        /// Stores the item and redraws at once; a null item is stored but leaves the existing texts
        /// unchanged.
        /// </summary>
        public void SetupItem(ConfigItem item)
        {
            currentItem = item;
            UpdateDisplay();
        }

        private void UpdateDisplay()
        {
            if (currentItem == null) return;

            // Each label is optional: unassigned fields are skipped, so a prefab may carry only
            // some of them.
            if (idText != null)
                idText.text = "ID:" + currentItem.Id;

            if (priceText != null)
                priceText.text = $"Price:{currentItem.Price}";

            if (priceTypeText != null)
                priceTypeText.text = $"PriceType:{currentItem.PriceType}";

            if (rewardCountText != null)
                rewardCountText.text = $"Count:{currentItem.RewardCount}";

            if (rewardTypeText != null)
                rewardTypeText.text = $"Reward Type:{currentItem.RewardType}";
        }
        
        // Геттер для доступа к данным
        public ConfigItem GetCurrentItem()
        {
            // Returns null until SetupItem has been called.
            return currentItem;
        }
    }
}
