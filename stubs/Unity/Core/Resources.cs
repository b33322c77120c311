// Stand-in for UnityEngine.Resources and TextAsset: files under the output's Resources folder (engine stand-in, not Unity).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset() : this("") { }

        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }

        internal TextAsset(byte[] bytes) { data = bytes; }

        public string text => Encoding.UTF8.GetString(data);
        public byte[] bytes => data;
        public long dataSize => data.Length;

        public override string ToString() => text;
    }

    public static class Resources
    {
        private static readonly List<(Type type, Func<string, Object> load)> loaders = new List<(Type, Func<string, Object>)>();
        private static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();

        /// <summary>Stand-in only: the folder Load reads from (default: Resources next to the running program).</summary>
        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>
        /// Stand-in only: Load&lt;T&gt; for a T that is not TextAsset asks these. The loader gets the full path of a
        /// file named "Resources/&lt;path&gt;" or "Resources/&lt;path&gt;.&lt;any extension&gt;"; candidates are tried in
        /// name order until one gives an object.
        /// </summary>
        public static void RegisterLoader(Type t, Func<string, Object> loader)
        {
            lock (loaders)
            {
                loaders.Add((t, loader));
            }
        }

        private static string[] Files(string path)
        {
            string full = Path.Combine(Root, path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(full), file = Path.GetFileName(full);
            if (!Directory.Exists(dir) || file.Length == 0)
            {
                return Array.Empty<string>();
            }
            return Directory.GetFiles(dir).Where(f => Path.GetFileName(f) == file || Path.GetFileNameWithoutExtension(f) == file)
                .Where(f => !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path) => Load(path, typeof(Object));

        /// <summary>The same object for the same path and type each time; null when there is no such file.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            lock (cache)
            {
                if (cache.TryGetValue((path, systemTypeInstance), out Object hit) && hit)
                {
                    return hit;
                }
            }
            Object result = LoadUncached(path, systemTypeInstance);
            if (result != null)
            {
                result.name = Path.GetFileName(path);
                lock (cache)
                {
                    cache[(path, systemTypeInstance)] = result;
                }
            }
            return result;
        }

        private static Object LoadUncached(string path, Type type)
        {
            string[] files = Files(path);
            if (files.Length == 0)
            {
                return null;
            }
            if (type == typeof(TextAsset))
            {
                return new TextAsset(File.ReadAllBytes(files[0]));
            }
            (Type type, Func<string, Object> load)[] candidates;
            lock (loaders)
            {
                candidates = loaders.Where(l => type.IsAssignableFrom(l.type)).OrderBy(l => l.type == type ? 0 : 1).ToArray();
            }
            foreach (var l in candidates)
            {
                foreach (string f in files)
                {
                    try
                    {
                        Object o = l.load(f);
                        if (o != null && type.IsInstanceOfType(o))
                        {
                            return o;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return type == typeof(Object) ? new TextAsset(File.ReadAllBytes(files[0])) : null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir))
            {
                return Array.Empty<T>();
            }
            return Directory.GetFiles(dir).Select(f => Path.GetFileNameWithoutExtension(f)).Distinct()
                .Select(n => Load<T>(string.IsNullOrEmpty(path) ? n : path.TrimEnd('/') + "/" + n)).Where(o => o != null).ToArray();
        }

        public static void UnloadAsset(Object assetToUnload) { }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.SetDone();
            return op;
        }
    }
}
