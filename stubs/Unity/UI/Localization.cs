// Stand-in for the Unity Localization package (UnityEngine.Localization*) (engine stand-in, not Unity).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public LocaleIdentifier(string code) => Code = code;

        public string Code { get; }
    }

    public class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; internal set; }
    }

    /// <summary>One entry of a string table in the selected locale. Subscribing to
    /// <see cref="StringChanged"/> calls the handler at once, then again on every locale change.</summary>
    public class LocalizedString
    {
        public delegate void ChangeHandler(string value);

        private readonly TableReference table;
        private readonly TableEntryReference entry;
        private ChangeHandler handlers;

        public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
        {
            table = tableReference;
            entry = entryReference;
        }

        public event ChangeHandler StringChanged
        {
            add
            {
                if (handlers == null)
                {
                    LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
                }
                handlers += value;
                // The handler runs synchronously during the subscription here; in Unity the first
                // call may come later, once the string table has loaded.
                value(GetLocalizedString());
            }
            remove
            {
                handlers -= value;
                if (handlers == null)
                {
                    LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
                }
            }
        }

        public string GetLocalizedString() => LocalizationSettings.StringDatabase.GetLocalizedString(table.Name, entry.Key);

        private void OnLocaleChanged(Locale locale) => handlers?.Invoke(GetLocalizedString());
    }
}

namespace UnityEngine.Localization.Tables
{
    public struct TableReference
    {
        internal string Name;

        public static implicit operator TableReference(string name) => new TableReference { Name = name };
    }

    public struct TableEntryReference
    {
        internal string Key;

        public static implicit operator TableEntryReference(string key) => new TableEntryReference { Key = key };
    }
}

namespace UnityEngine.Localization.Settings
{
    public interface ILocalesProvider
    {
        List<Locale> Locales { get; }
        Locale GetLocale(LocaleIdentifier id);
    }

    public interface IStartupLocaleSelector
    {
        Locale GetStartupLocale(ILocalesProvider availableLocales);
    }

    public interface IInitialize
    {
        void PostInitialization(LocalizationSettings settings);
    }

    internal class LocalesProvider : ILocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();

        public Locale GetLocale(LocaleIdentifier id) => Locales.FirstOrDefault(l => l.Identifier.Code == id.Code);
    }

    /// <summary>String tables read from Resources/Localization/{table}.json: {"en":{"key":"text"},"ru":{...}}.</summary>
    internal class LocalizedStringDatabase
    {
        private readonly Dictionary<string, Dictionary<string, Dictionary<string, string>>> tables = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();

        public string GetLocalizedString(string table, string key)
        {
            if (!tables.TryGetValue(table, out var byLocale))
            {
                TextAsset file = Resources.Load<TextAsset>("Localization/" + table);
                tables[table] = byLocale = file != null
                    ? JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(file.text)
                    : new Dictionary<string, Dictionary<string, string>>();
            }
            return byLocale.TryGetValue(LocalizationSettings.SelectedLocale?.Identifier.Code ?? "", out var strings) && strings.TryGetValue(key, out string text)
                ? text
                : $"No translation found for '{key}' in {table}";
        }
    }

    /// <summary>Initialised on first use from Resources/Localization/LocalizationSettings.json:
    /// {"projectLocale":"en","locales":[{"code"}],"startupSelectors":["TypeName",...]}.
    /// The first startup selector that returns a locale picks it, else the project locale.</summary>
    public class LocalizationSettings : ScriptableObject
    {
        private static LocalizationSettings instance;
        private static Locale selected;
        private readonly LocalesProvider locales = new LocalesProvider();

        public static event Action<Locale> SelectedLocaleChanged;

        private static LocalizationSettings Instance => instance ?? Initialize();
        public static ILocalesProvider AvailableLocales => Instance.locales;
        internal static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();

        public static Locale SelectedLocale
        {
            get
            {
                _ = Instance;
                return selected;
            }
            set
            {
                _ = Instance;
                if (value != selected)
                {
                    selected = value;
                    SelectedLocaleChanged?.Invoke(value);
                }
            }
        }

        public Locale GetSelectedLocale() => selected;

        /// <summary>Forgets the settings, so the next use initialises them again (EngineHost.Reset, between tests).</summary>
        internal static void Reset() => instance = null;

        private static LocalizationSettings Initialize()
        {
            instance = CreateInstance<LocalizationSettings>();
            JObject data = JObject.Parse(Resources.Load<TextAsset>("Localization/LocalizationSettings").text);
            foreach (JToken l in data["locales"])
            {
                var locale = CreateInstance<Locale>();
                locale.Identifier = new LocaleIdentifier((string)l["code"]);
                locale.name = locale.Identifier.Code;
                instance.locales.Locales.Add(locale);
            }
            var types = EngineHost.GameTypes().ToList();
            var selectors = data["startupSelectors"].Values<string>()
                .Select(n => types.First(t => t.Name == n && typeof(IStartupLocaleSelector).IsAssignableFrom(t)))
                .Select(t => (IStartupLocaleSelector)Activator.CreateInstance(t))
                .ToList();
            selected = selectors.Select(s => s.GetStartupLocale(instance.locales)).FirstOrDefault(l => l != null)
                ?? instance.locales.GetLocale(new LocaleIdentifier((string)data["projectLocale"]));
            foreach (IInitialize init in selectors.OfType<IInitialize>())
            {
                init.PostInitialization(instance);
            }
            return instance;
        }
    }
}

namespace UnityEngine.Localization.Components
{
    /// <summary>
    /// An empty component here, unlike Unity's, which holds a string reference and raises an update
    /// event with the localized text.
    /// </summary>
    public class LocalizeStringEvent : MonoBehaviour { }
}
