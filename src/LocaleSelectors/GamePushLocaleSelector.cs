/*
 * Restores the player's last locale at startup and saves the chosen locale after localization
 * initializes, both through the PlayerPrefs key "selected-locale". Both entry points first write
 * an "ignored" log line and then still run.
 */
using System;
using UI.Localizaton;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace LocaleSelectors
{
    [Serializable]
    public sealed class GamePushLocaleSelector : IStartupLocaleSelector, IInitialize
    {
        public Locale GetStartupLocale(ILocalesProvider availableLocales)
        {
            LogIgnoreMessage(nameof(GetStartupLocale));

            var lastSelectedLocaleCode = PlayerPrefs.GetString("selected-locale", "");
            if (!string.IsNullOrEmpty(lastSelectedLocaleCode))
            {
                // The stored code is used only if the available locales contain it; an unknown
                // code falls through to null.
                var savedLocale = availableLocales.GetLocale(new LocaleIdentifier(lastSelectedLocaleCode));
                if (savedLocale != null)
                {
                    Log($"Restored locale from PlayerPrefs: \"{lastSelectedLocaleCode}\"");
                    return savedLocale;
                }
            }

            // Returning null lets the Localization system try its next startup selector.
            return null;
        }

        public void PostInitialization(LocalizationSettings settings)
        {
            LogIgnoreMessage(nameof(PostInitialization));

            // The selected locale is saved on every startup so the next run restores it, and
            // PlayerPrefs.Save flushes it at once.
            var currentIso = settings.GetSelectedLocale().Identifier.Code;
            SavePlayerPrefs(currentIso);

            RefreshCurrentLocale.TriggerLanguageChangeEvent();

            Log($"Saved current locale: \"{currentIso}\"");
        }

        private void LogIgnoreMessage(string methodName)
        {
            Log(Application.isEditor
                ? $"\"{methodName}\" is ignored in editor"
                : $"\"{methodName}\" is ignored on non-WebGL platform");
        }

        private void Log(string message)
        {
            Debug.Log($"[{nameof(GamePushLocaleSelector)}] {message}");
        }

        private void SavePlayerPrefs(string currentIso)
        {
            PlayerPrefs.SetString("selected-locale", currentIso);
            PlayerPrefs.Save();
        }
    }
}
