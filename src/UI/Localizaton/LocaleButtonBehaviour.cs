/*
 * Binds a uGUI button to one serialized Locale. Clicking it selects that locale through the static
 * Select, and the button is disabled while its locale is already the selected one. OnEnable
 * subscribes to SelectedLocaleChanged and applies the current state at once, and OnDisable removes
 * both subscriptions.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

namespace UI.Localizaton
{
    [DisallowMultipleComponent]
    public sealed class LocaleButtonBehaviour : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField] private Button button;

        [Header("Settings")]
        [SerializeField] private Locale locale;

        private void OnValidate()
        {
            // In the editor, an unassigned button is filled from the children; an assigned one is
            // kept.
            if (button is not null) return;
            button = GetComponentInChildren<Button>();
        }

        private void OnEnable()
        {
            button.onClick.AddListener(OnClicked);
            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
            OnLocaleChanged(LocalizationSettings.SelectedLocale);
        }

        private void OnDisable()
        {
            button.onClick.RemoveListener(OnClicked);
            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        }

        private void OnClicked()
        {
            Select(locale);
        }

        /// <summary>Selects the locale, saves it for the next start and raises the language-change event.</summary>
        public static void Select(Locale locale)
        {
            LocalizationSettings.SelectedLocale = locale;
            // Stores the locale code under "selected-locale", the key that RefreshCurrentLocale
            // reads back.
            PlayerPrefs.SetString("selected-locale", locale.Identifier.Code);
            PlayerPrefs.Save();
            RefreshCurrentLocale.TriggerLanguageChangeEvent();
        }

        private void OnLocaleChanged(Locale newLocale)
        {
            button.interactable = locale != newLocale;
        }
    }
}
