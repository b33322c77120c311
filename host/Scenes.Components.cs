// The host's components several scenes hold: touch controls, language buttons, debug displays (not Unity scenes).
using UI.Localizaton;
using Ui.Control;
using Ui.DisplayData;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>One uGUI button per available locale, and the current-language holder.</summary>
        private static void LanguageButtons()
        {
            // Each available locale gets a child button named "locale-" plus its code, for example
            // locale-en.
            var canvas = new GameObject("LanguageButtons", typeof(RectTransform), typeof(Canvas));
            // The locale list is read once, at build time, so a locale added later gets no button.
            foreach (var locale in LocalizationSettings.AvailableLocales.Locales)
            {
                var button = UiChild<Button>(canvas, "locale-" + locale.Identifier.Code);
                var behaviour = button.gameObject.AddComponent<LocaleButtonBehaviour>();
                // The button and locale fields are filled by reflection, as a scene file would
                // fill them.
                Set(behaviour, "button", button);
                Set(behaviour, "locale", locale);
            }
            // A separate child holds the current-language display.
            UiChild<RefreshCurrentLocale>(canvas, "CurrentLocale");
        }

        /// <summary>Config values and items, backend URL and version.</summary>
        private static void DebugDisplays()
        {
            var canvas = new GameObject("DebugCanvas", typeof(RectTransform), typeof(Canvas));
            var data = UiChild<DisplayConfigData>(canvas, "ConfigData");
            // Each field name must match the component's field exactly, because Set throws
            // ArgumentException when neither the type nor any of its bases has that field.
            Set(data, "someBoolValueText", TmpLabel(data.gameObject, "SomeBoolValue"));
            Set(data, "someIntValueText", TmpLabel(data.gameObject, "SomeIntValue"));
            Set(data, "someStringValueText", TmpLabel(data.gameObject, "SomeStringValue"));
            var list = new GameObject("ConfigList", typeof(RectTransform));
            list.transform.SetParent(data.transform, false);
            Set(data, "listContainer", list.transform);
            // Every item field gets a TMP label child named after the field, so one string names
            // both the child and the field that Set fills.
            Set(data, "listItemPrefab", EngineHost.Prefab("ConfigItem", item =>
            {
                var display = item.AddComponent<ConfigItemDisplay>();
                foreach (var field in new[] { "idText", "priceText", "priceTypeText", "rewardCountText", "rewardTypeText" })
                {
                    Set(display, field, TmpLabel(item, field));
                }
            }));
            // ConfigDisplayManager sits on the same object as the data display and is handed that
            // display through displayConfigData.
            Set(data.gameObject.AddComponent<ConfigDisplayManager>(), "displayConfigData", data);
            Set(UiChild<DisplayBackendUrl>(canvas, "BackendUrl"), "text", TmpLabel(canvas, "BackendUrlText"));
            Set(UiChild<DisplayVersion>(canvas, "Version"), "text", TmpLabel(canvas, "BuildVersionText"));
        }

        /// <summary>The uGUI touch controls: joystick and action buttons, shown on handhelds only.</summary>
        private static void TouchControls()
        {
            var canvas = new GameObject("TouchControls", typeof(RectTransform), typeof(Canvas));
            var controller = canvas.AddComponent<UIController>();
            var joystick = UiChild<JoystickUIController>(canvas, "Joystick");
            // The joystick and the buttons each get an Image alongside their controller.
            joystick.gameObject.AddComponent<Image>();
            var buttons = UiChild<MobileButtonsUIController>(canvas, "MobileButtons");
            buttons.gameObject.AddComponent<Image>();
            // Set only writes fields, so these values go into the backing fields of UIController's
            // two auto-properties.
            Set(controller, "<JoystickUIController>k__BackingField", joystick);
            Set(controller, "<MobileButtonsUIController>k__BackingField", buttons);
        }
    }
}
