/*
 * Triggers one refresh of the linked config display once the injected config service reports its
 * config loaded, either at Start or by polling every frame in Update until it does. After that,
 * refreshes happen only when RefreshDisplay or ForceRefresh is called.
 */
using Configs;
using Services;
using Reflex.Attributes;

namespace Ui.DisplayData
{
    using UnityEngine;
    using Logger = Common.Logging.Logger;

    public class ConfigDisplayManager : MonoBehaviour
    {
        [Header("Display Components")]
        [SerializeField] private DisplayConfigData displayConfigData;

        [Inject]
        private Interfaces.IConfigService configService;

        /// <summary>
        /// Set after the first automatic refresh so Update stops redrawing each frame.
        /// </summary>
        private bool wasConfigLoaded;

        private void Start()
        {
            if (configService.IsConfigLoaded)
            {
                RefreshDisplay();
                wasConfigLoaded = true;
            }
        }

        private void Update()
        {
            // Ждем загрузки конфига, если его не было на старте
            if (!wasConfigLoaded && configService.IsConfigLoaded)
            {
                RefreshDisplay();
                wasConfigLoaded = true;
            }
        }

        public void RefreshDisplay()
        {
            // Does nothing when no display is linked in the inspector.
            if (displayConfigData != null)
            {
                displayConfigData.RefreshDisplay();
            }
        }

        // Метод для ручного обновления (можно вызвать из кнопки в UI)
        public void ForceRefresh()
        {
            RefreshDisplay();
        }

        // Метод для проверки состояния
        public bool IsConfigReady()
        {
            return configService.IsConfigLoaded;
        }
    }
}
