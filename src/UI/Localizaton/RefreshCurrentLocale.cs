/*
 * Maps stored locale codes to display names. When TriggerLanguageChangeEvent is raised, which
 * LocaleButtonBehaviour.Select does after saving the code, it refreshes currentValue on each
 * enabled instance. The static event holds an instance's subscription only between its OnEnable
 * and OnDisable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Components;

namespace UI.Localizaton
{
    public class RefreshCurrentLocale : MonoBehaviour
    {
        public static event System.Action OnLanguageChangeEvent;

        [SerializeField]
        private LocalizeStringEvent localizeStringEvent;

        public string currentValue;

        private static readonly Dictionary<string, string> LocaleDisplayNames = new()
        {
            { "en", "English" },
            { "ru", "Русский" },
            { "fr", "Français" },
            { "de", "Deutsch" },
            { "es", "Español" },
            { "it", "Italiano" },
            { "pt", "Português" },
            { "zh", "中文" },
            { "ja", "日本語" },
            { "ko", "한국어" },
        };

        public static string GetLanguageDisplayName(string localeCode)
        {
            // A listed code such as "de" returns "Deutsch"; an unlisted one such as "pt-BR" comes
            // back unchanged as "pt-BR".
            return LocaleDisplayNames.TryGetValue(localeCode, out var name) ? name : localeCode;
        }

        private void OnEnable()
        {
            OnLanguageChangeEvent += OnLanguageChange;
        }

        private void OnDisable()
        {
            OnLanguageChangeEvent -= OnLanguageChange;
        }

        public static void TriggerLanguageChangeEvent()
        {
            OnLanguageChangeEvent?.Invoke();
        }

        private void OnLanguageChange()
        {
            // Uses "en" when no locale has been saved yet.
            var locale = PlayerPrefs.GetString("selected-locale", "en");
            currentValue = GetLanguageDisplayName(locale);
        }
    }
}
