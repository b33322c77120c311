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

        public static implicit operator LocaleIdentifier(string code) => new LocaleIdentifier(code);
        public override string ToString() => Code;
    }

    public class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; private set; }
        public string LocaleName { get; private set; }

        public static Locale CreateLocale(string code, string localeName = null)
        {
            var locale = CreateInstance<Locale>();
            locale.Identifier = new LocaleIdentifier(code);
            locale.LocaleName = localeName ?? code;
            locale.name = $"{locale.LocaleName} ({code})";
            return locale;
        }

        public override string ToString() => name;
    }

    /// <summary>One entry of a string table in the selected locale. Subscribing to
    /// <see cref="StringChanged"/> calls the handler at once, then again on every locale change.</summary>
    public class LocalizedString
    {
        public delegate void ChangeHandler(string value);

        private ChangeHandler handlers;

        public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
        {
            TableReference = tableReference;
            TableEntryReference = entryReference;
        }

        public TableReference TableReference { get; set; }
        public TableEntryReference TableEntryReference { get; set; }

        public event ChangeHandler StringChanged
        {
            add
            {
                if (handlers == null)
                {
                    LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
                }
                handlers += value;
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

        public string GetLocalizedString() =>
            LocalizationSettings.StringDatabase.GetLocalizedString(TableReference, TableEntryReference);

        public void RefreshString() => handlers?.Invoke(GetLocalizedString());

        private void OnLocaleChanged(Locale locale) => RefreshString();
    }
}

namespace UnityEngine.Localization.Tables
{
    public struct TableReference
    {
        public string TableCollectionName { get; set; }

        public static implicit operator TableReference(string name) => new TableReference { TableCollectionName = name };
        public override string ToString() => TableCollectionName;
    }

    public struct TableEntryReference
    {
        public string Key { get; set; }

        public static implicit operator TableEntryReference(string key) => new TableEntryReference { Key = key };
        public override string ToString() => Key;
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

    public class LocalesProvider : ILocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();

        public Locale GetLocale(LocaleIdentifier id) => Locales.FirstOrDefault(l => l.Identifier.Code == id.Code);
    }

    /// <summary>String tables read from Resources/Localization/{table}.json: {"en":{"key":"text"},"ru":{...}}.</summary>
    public class LocalizedStringDatabase
    {
        private readonly Dictionary<string, Dictionary<string, Dictionary<string, string>>> tables = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();

        public string GetLocalizedString(TableReference table, TableEntryReference entry, Locale locale = null)
        {
            string name = table.TableCollectionName;
            if (!tables.TryGetValue(name, out var byLocale))
            {
                TextAsset file = Resources.Load<TextAsset>("Localization/" + name);
                byLocale = file != null
                    ? JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(file.text)
                    : new Dictionary<string, Dictionary<string, string>>();
                tables[name] = byLocale;
            }
            string code = (locale ?? LocalizationSettings.SelectedLocale)?.Identifier.Code ?? "";
            return byLocale.TryGetValue(code, out var strings) && strings.TryGetValue(entry.Key, out string text)
                ? text
                : $"No translation found for '{entry.Key}' in {name}";
        }
    }

    /// <summary>Initialised on first use from Resources/Localization/LocalizationSettings.json:
    /// {"projectLocale":"en","locales":[{"code","name"}],"startupSelectors":["TypeName",...]}.
    /// The first startup selector that returns a locale picks it, else the project locale.</summary>
    public class LocalizationSettings : ScriptableObject
    {
        private static LocalizationSettings instance;
        private static Locale selected;
        private LocalesProvider locales;

        public static event Action<Locale> SelectedLocaleChanged;

        public static LocalizationSettings Instance => instance ?? Initialize();
        public static ILocalesProvider AvailableLocales => Instance.locales;
        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();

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
                if (value == selected)
                {
                    return;
                }
                selected = value;
                Debug.Log($"[Localization] Selected locale: {value?.Identifier.Code}");
                SelectedLocaleChanged?.Invoke(value);
            }
        }

        public Locale GetSelectedLocale() => selected;

        /// <summary>Forgets the settings, so the next use initialises them again (EngineHost.Reset, between tests).</summary>
        internal static void Reset() => instance = null;

        private static LocalizationSettings Initialize()
        {
            instance = CreateInstance<LocalizationSettings>();
            instance.locales = new LocalesProvider();
            JObject data = JObject.Parse(Resources.Load<TextAsset>("Localization/LocalizationSettings")?.text ?? "{}");
            foreach (JToken l in data["locales"] ?? new JArray())
            {
                instance.locales.Locales.Add(Locale.CreateLocale((string)l["code"], (string)l["name"]));
            }
            var selectors = new List<IStartupLocaleSelector>();
            foreach (string typeName in data["startupSelectors"]?.Values<string>() ?? Enumerable.Empty<string>())
            {
                Type type = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(a => { try { return a.GetTypes(); } catch { return Type.EmptyTypes; } })
                    .FirstOrDefault(t => t.Name == typeName && typeof(IStartupLocaleSelector).IsAssignableFrom(t));
                if (type == null)
                {
                    Debug.LogWarning($"[Localization] Startup selector not found: {typeName}");
                    continue;
                }
                selectors.Add((IStartupLocaleSelector)Activator.CreateInstance(type));
            }
            selected = selectors.Select(s => s.GetStartupLocale(instance.locales)).FirstOrDefault(l => l != null)
                ?? instance.locales.GetLocale((string)data["projectLocale"] ?? "en")
                ?? instance.locales.Locales.FirstOrDefault();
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
    public class LocalizeStringEvent : MonoBehaviour { }
}
