/*
 * A startup locale selector that picks nothing: it only logs when called and returns null, so the
 * Localization system moves on to its other startup selectors.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace LocaleSelectors
{
    [Serializable]
    public sealed class CustomLocaleSelector : IStartupLocaleSelector, IInitialize
    {
        public void PostInitialization(LocalizationSettings settings)
        {
            Log(nameof(PostInitialization));
        }

        public Locale GetStartupLocale(ILocalesProvider localesProvider)
        {
            Log("GetStartupLocale returns null");

            return null;
        }

        private void Log(string message)
        {
            Debug.Log($"[{nameof(CustomLocaleSelector)}] {message}");
        }
    }
}
