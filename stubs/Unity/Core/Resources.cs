// Stand-in for UnityEngine.Resources and TextAsset: files under the output's Resources folder (engine stand-in, not Unity).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.UIElements;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public static class Resources
    {
        private static readonly string Root = Path.Combine(AppContext.BaseDirectory, "Resources");
        private static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();

        /// <summary>
        /// The same object for the same path and type each time; null when there is no such file.
        /// The file is "Resources/&lt;path&gt;.&lt;extension&gt;": .uxml for VisualTreeAsset, .png/.jpg for Texture2D,
        /// JSON for PanelSettings, any text for TextAsset.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            lock (cache)
            {
                if (!cache.TryGetValue((path, typeof(T)), out Object result))
                {
                    string full = Path.Combine(Root, path);
                    string file = Directory.Exists(Path.GetDirectoryName(full))
                        ? Directory.GetFiles(Path.GetDirectoryName(full), Path.GetFileName(full) + ".*").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault()
                        : null;
                    result = file == null ? null : Read(file, typeof(T));
                    if (result != null)
                    {
                        result.name = Path.GetFileName(path);
                    }
                    cache[(path, typeof(T))] = result;
                }
                return result as T;
            }
        }

        private static Object Read(string file, Type type)
        {
            if (type == typeof(Texture2D))
            {
                return Texture2D.ReadFile(file);
            }
            string text = File.ReadAllText(file);
            if (type == typeof(VisualTreeAsset))
            {
                return VisualTreeAsset.FromText(text);
            }
            if (type == typeof(PanelSettings))
            {
                return PanelSettings.FromText(text);
            }
            return type == typeof(TextAsset) ? new TextAsset { text = text } : null;
        }
    }
}
