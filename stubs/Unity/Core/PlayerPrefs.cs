// Stand-in for UnityEngine.PlayerPrefs: kept in PlayerPrefs.json under Application.persistentDataPath (engine stand-in, not Unity).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>Values are written to the file on Save and at quit, as Unity does.</summary>
    public static class PlayerPrefs
    {
        private static readonly object gate = new object();
        private static Dictionary<string, JValue> values;
        private static string loadedFrom;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, JValue> Values
        {
            get
            {
                string file = FilePath;
                if (values == null || loadedFrom != file)
                {
                    values = new Dictionary<string, JValue>();
                    loadedFrom = file;
                    if (File.Exists(file))
                    {
                        try
                        {
                            foreach (var p in JObject.Parse(File.ReadAllText(file)).Properties())
                            {
                                if (p.Value is JValue v)
                                {
                                    values[p.Name] = v;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogWarning("PlayerPrefs file unreadable, starting empty: " + e.Message);
                        }
                    }
                }
                return values;
            }
        }

        private static void Set(string key, JValue value)
        {
            lock (gate)
            {
                Values[key] = value;
            }
        }

        private static JValue Get(string key, JTokenType type)
        {
            lock (gate)
            {
                return Values.TryGetValue(key, out JValue v) && v.Type == type ? v : null;
            }
        }

        public static void SetString(string key, string value) => Set(key, new JValue(value ?? ""));
        public static void SetInt(string key, int value) => Set(key, new JValue(value));
        public static void SetFloat(string key, float value) => Set(key, new JValue((double)value));
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => (string)Get(key, JTokenType.String) ?? defaultValue;
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => (int?)Get(key, JTokenType.Integer) ?? defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => (float?)Get(key, JTokenType.Float) ?? defaultValue;

        public static bool HasKey(string key)
        {
            lock (gate)
            {
                return Values.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (gate)
            {
                Values.Remove(key);
            }
        }

        public static void DeleteAll()
        {
            lock (gate)
            {
                Values.Clear();
            }
        }

        public static void Save()
        {
            lock (gate)
            {
                var o = new JObject();
                foreach (var p in Values)
                {
                    o[p.Key] = p.Value;
                }
                File.WriteAllText(FilePath, o.ToString(Formatting.Indented));
            }
        }
    }
}
