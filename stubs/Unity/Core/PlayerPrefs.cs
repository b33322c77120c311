// Stand-in for UnityEngine.PlayerPrefs: kept in PlayerPrefs.json under Application.persistentDataPath (engine stand-in, not Unity).
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>Values are written to the file on Save and at quit, as Unity does.</summary>
    public static class PlayerPrefs
    {
        private static readonly object gate = new object();
        private static JObject values;
        private static string loadedFrom;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        /// <summary>The values of the current data folder, read from its file on first use.</summary>
        private static JObject Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(loadedFrom) ? JObject.Parse(File.ReadAllText(loadedFrom)) : new JObject();
                }
                return values;
            }
        }

        private static JToken Get(string key, JTokenType type)
        {
            lock (gate)
            {
                JToken v = Values[key];
                return v?.Type == type ? v : null;
            }
        }

        private static void Set(string key, JToken value)
        {
            lock (gate)
            {
                Values[key] = value;
            }
        }

        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static void SetInt(string key, int value) => Set(key, value);
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => (string)Get(key, JTokenType.String) ?? defaultValue;
        public static int GetInt(string key, int defaultValue) => (int?)Get(key, JTokenType.Integer) ?? defaultValue;

        public static void DeleteKey(string key)
        {
            lock (gate)
            {
                Values.Remove(key);
            }
        }

        public static void Save()
        {
            lock (gate)
            {
                File.WriteAllText(FilePath, Values.ToString());
            }
        }
    }
}
