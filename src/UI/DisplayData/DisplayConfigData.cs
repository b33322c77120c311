/*
 * Renders the injected config service's game config: three scalar values go into optional labels
 * and its item list becomes instantiated prefab rows under a container. It draws once in Start if
 * the config is already loaded, and again whenever RefreshDisplay is called, each time rebuilding
 * the list from scratch.
 */
using Configs;
using Services;
using Reflex.Attributes;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Ui.DisplayData
{
    using Logger = Common.Logging.Logger;
    
    public class DisplayConfigData : MonoBehaviour
    {
        [Header("UI Components")]
        [SerializeField] private TextMeshProUGUI someBoolValueText;
        [SerializeField] private TextMeshProUGUI someIntValueText;
        [SerializeField] private TextMeshProUGUI someStringValueText;
        [SerializeField] private Transform listContainer;
        [SerializeField] private GameObject listItemPrefab;

        [Inject]
        private Interfaces.IConfigService configService;

        private void Start()
        {
            // Проверяем, что конфиг загружен
            if (!configService.IsConfigLoaded)
            {
                Logger.Warning("Конфиг еще не загружен! Попробуйте позже.", nameof(DisplayConfigData));
                return;
            }

            DisplayConfig();
        }

        private void DisplayConfig()
        {
            // Checked again because RefreshDisplay reaches here directly, possibly before the
            // config has loaded.
            if (!configService.IsConfigLoaded)
            {
                Logger.Warning("Конфиг не загружен!", nameof(DisplayConfigData));
                return;
            }

            var gameConfig = configService.GameConfig;
            
            // Отображаем базовые значения
            if (someBoolValueText != null)
                someBoolValueText.text = gameConfig.SomeBoolValue.ToString();

            if (someIntValueText != null)
                someIntValueText.text = gameConfig.SomeIntValue.ToString();

            if (someStringValueText != null)
                someStringValueText.text = gameConfig.SomeStringValue;

            // Отображаем список
            CreateListItems(gameConfig.SomeList);

            // Logged on each successful draw, including every refresh.
            Logger.Info("Конфиг отображен в UI", nameof(DisplayConfigData));
        }

        private void CreateListItems(List<ConfigItem> items)
        {
            // Without both references the list is skipped, though the scalar labels above have
            // already been set.
            if (listContainer == null || listItemPrefab == null)
            {
                Logger.Warning("listContainer или listItemPrefab не назначены!", nameof(DisplayConfigData));
                return;
            }

            // Очищаем существующие элементы
            foreach (Transform child in listContainer)
            {
                // Old rows are removed so repeated refreshes do not stack duplicates; Destroy only
                // takes effect at the end of the frame, so the old rows stay children of the
                // container until then.
                Destroy(child.gameObject);
            }

            // Создаем новые элементы
            foreach (var item in items)
            {
                var itemGO = Instantiate(listItemPrefab, listContainer);
                
                // Если на префабе есть скрипт ConfigItemDisplay, используем его
                var displayScript = itemGO.GetComponent<ConfigItemDisplay>();
                // Rows from a prefab with ConfigItemDisplay get per-field labels; any other prefab
                // gets one summary line in its first TextMeshProUGUI child, and no text if it has
                // none.
                if (displayScript != null)
                {
                    displayScript.SetupItem(item);
                }
                else
                {
                    // Иначе просто устанавливаем текст
                    var textComponent = itemGO.GetComponentInChildren<TextMeshProUGUI>();
                    if (textComponent != null)
                    {
                        textComponent.text = $"ID:{item.Id}, Price:{item.Price}, PriceType:{item.PriceType}, " +
                                           $"Count:{item.RewardCount}, Type:{item.RewardType}";
                    }
                }
            }
        }

        // Метод для обновления отображения (можно вызвать из других скриптов)
        public void RefreshDisplay()
        {
            DisplayConfig();
        }
    }
}
