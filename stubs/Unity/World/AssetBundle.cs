// Stand-in for UnityEngine.AssetBundle and Hash128; a bundle file is JSON in the stand-in's own format (engine stand-in, not Unity).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using SuperTiled2Unity;
using UnityEngine.Tilemaps;

namespace UnityEngine
{
    /// <summary>
    /// Named assets, each a GameObject tree built on first load as an inactive-scene template (like a
    /// prefab) that callers Instantiate. File format: { "name"?: "...", "assets": [ { "name", "root": NODE } ] },
    /// NODE = { name, active, position, components: [ { type: Grid|Tilemap|TilemapRenderer|SpriteRenderer|
    /// SuperMap|SuperCustomProperties|BoxCollider2D, ... } ], children: [NODE] }.
    /// </summary>
    public class AssetBundle : Object
    {
        private static readonly List<AssetBundle> loaded = new List<AssetBundle>();

        private readonly List<(string name, JObject root)> assets = new List<(string, JObject)>();
        private readonly Dictionary<string, GameObject> built = new Dictionary<string, GameObject>();
        private readonly Dictionary<string, Tile> tiles = new Dictionary<string, Tile>();
        private Texture2D atlas;

#pragma warning disable CA2255 // the stand-in hooks itself into the quit when loaded
        [System.Runtime.CompilerServices.ModuleInitializer]
#pragma warning restore CA2255
        internal static void Hook() => Application.quitting += () => { lock (loaded) loaded.Clear(); };

        /// <summary>Parses and registers a bundle; null with an error text when it is no bundle or its assets are already loaded.</summary>
        internal static AssetBundle Load(byte[] data, string source, out string error)
        {
            error = null;
            var bundle = new AssetBundle();
            try
            {
                var json = JObject.Parse(Encoding.UTF8.GetString(data ?? Array.Empty<byte>()));
                foreach (var a in (JArray)json["assets"] ?? new JArray())
                {
                    bundle.assets.Add(((string)a["name"] ?? "", (JObject)a["root"] ?? new JObject()));
                }
                string file = source == null ? "" : Path.GetFileName(source.Split('?')[0]);
                bundle.name = (string)json["name"] ?? file;
            }
            catch (Exception)
            {
                error = $"Failed to decompress data for the AssetBundle '{source}'.";
                return null;
            }
            lock (loaded)
            {
                var names = new HashSet<string>(bundle.assets.Select(a => a.name), StringComparer.OrdinalIgnoreCase);
                if (loaded.Any(b => b.assets.Any(a => names.Contains(a.name))))
                {
                    error = $"The AssetBundle '{source}' can't be loaded because another AssetBundle with the same files is already loaded.";
                    return null;
                }
                loaded.Add(bundle);
            }
            return bundle;
        }

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            var b = Load(binary, "memory", out string error);
            if (b == null) Debug.LogError(error);
            return b;
        }

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError($"Unable to open archive file: {path}");
                return null;
            }
            var b = Load(File.ReadAllBytes(path), path, out string error);
            if (b == null) Debug.LogError(error);
            return b;
        }

        public string[] GetAllAssetNames() => assets.Select(a => a.name).ToArray();

        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;

        public Object LoadAsset(string name, Type type)
        {
            var (assetName, root) = Find(name);
            if (root == null) return null;
            if (!built.TryGetValue(assetName, out var go) || go == null)
            {
                SceneRegistry.AssetDepth++;
                try
                {
                    built[assetName] = go = Build(root, null);
                }
                finally
                {
                    SceneRegistry.AssetDepth--;
                }
            }
            return type.IsInstanceOfType(go) ? go : null;
        }

        public Object[] LoadAssetWithSubAssets(string name)
        {
            var asset = LoadAsset(name);
            return asset == null ? Array.Empty<Object>() : new[] { asset };
        }

        public AssetBundleRequest LoadAssetAsync(string name) => LoadAssetAsync(name, typeof(Object));

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => LoadAssetAsync(name, typeof(T));

        public AssetBundleRequest LoadAssetAsync(string name, Type type) => new AssetBundleRequest(LoadAsset(name, type));

        /// <summary>Releases the bundle; with true, the loaded templates are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            lock (loaded) loaded.Remove(this);
            if (unloadAllLoadedObjects)
            {
                foreach (var go in built.Values) DestroyImmediate(go);
            }
            built.Clear();
        }

        /// <summary>By exact name, ignoring case, or by the file name without extension.</summary>
        private (string name, JObject root) Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return (null, null);
            foreach (var a in assets)
            {
                if (string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileNameWithoutExtension(a.name), name, StringComparison.OrdinalIgnoreCase))
                    return a;
            }
            return (null, null);
        }

        private GameObject Build(JObject node, Transform parent)
        {
            var go = new GameObject((string)node["name"] ?? "GameObject");
            if (parent != null) go.transform.SetParent(parent, false);
            var p = node["position"] as JArray;
            if (p != null) go.transform.localPosition = new Vector3(F(p, 0), F(p, 1), F(p, 2));
            foreach (JObject c in (JArray)node["components"] ?? new JArray())
            {
                AddComponent(go, c);
            }
            foreach (JObject child in (JArray)node["children"] ?? new JArray())
            {
                Build(child, go.transform);
            }
            if ((bool?)node["active"] == false) go.SetActive(false);
            return go;
        }

        private void AddComponent(GameObject go, JObject c)
        {
            switch ((string)c["type"])
            {
                case "Grid":
                    var cs = c["cellSize"] as JArray;
                    go.AddComponent<Grid>().cellSize = cs == null ? new Vector3(1, 1, 0) : new Vector3(F(cs, 0), F(cs, 1), F(cs, 2));
                    break;
                case "Tilemap":
                    var tm = go.AddComponent<Tilemap>();
                    foreach (var r in (JArray)c["tiles"] ?? new JArray())
                    {
                        var tile = TileNamed((string)r["tile"] ?? "tile");
                        int x0 = (int?)r["x"] ?? 0, y0 = (int?)r["y"] ?? 0, w = (int?)r["w"] ?? 1, h = (int?)r["h"] ?? 1;
                        for (int y = y0; y < y0 + h; y++)
                        for (int x = x0; x < x0 + w; x++)
                            tm.SetTile(new Vector3Int(x, y, 0), tile);
                    }
                    break;
                case "TilemapRenderer":
                    go.AddComponent<TilemapRenderer>().sortingOrder = (int?)c["sortingOrder"] ?? 0;
                    break;
                case "SpriteRenderer":
                    go.AddComponent<SpriteRenderer>().sprite = BlankSprite((string)c["sprite"] ?? go.name);
                    break;
                case "SuperMap":
                    var map = go.AddComponent<SuperMap>();
                    map.m_Width = (int?)c["width"] ?? 0;
                    map.m_Height = (int?)c["height"] ?? 0;
                    map.m_TileWidth = (int?)c["tileWidth"] ?? 0;
                    map.m_TileHeight = (int?)c["tileHeight"] ?? 0;
                    map.m_Version = (string)c["version"];
                    map.m_TiledVersion = (string)c["tiledVersion"];
                    break;
                case "SuperCustomProperties":
                    var props = go.AddComponent<SuperCustomProperties>();
                    foreach (var kv in (JObject)c["properties"] ?? new JObject())
                    {
                        props.m_Properties.Add(new CustomProperty { m_Name = kv.Key, m_Value = kv.Value?.ToString() });
                    }
                    break;
                case "BoxCollider2D":
                    var box = go.AddComponent<BoxCollider2D>();
                    if (c["size"] is JArray size) box.size = new Vector2(F(size, 0), F(size, 1));
                    box.isTrigger = (bool?)c["isTrigger"] ?? false;
                    break;
            }
        }

        private Tile TileNamed(string tileName)
        {
            if (!tiles.TryGetValue(tileName, out var t))
            {
                t = ScriptableObject.CreateInstance<Tile>();
                t.name = tileName;
                t.sprite = BlankSprite(tileName);
                tiles[tileName] = t;
            }
            return t;
        }

        /// <summary>Blank placeholder art: one shared 16x16 texture.</summary>
        private Sprite BlankSprite(string spriteName)
        {
            atlas ??= new Texture2D(16, 16, TextureFormat.RGBA32, false) { name = name + "_atlas", filterMode = FilterMode.Point };
            var s = Sprite.Create(atlas, new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f), 16);
            s.name = spriteName;
            return s;
        }

        private static float F(JArray a, int i) => a.Count > i ? (float)a[i] : 0f;
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object asset)
        {
            this.asset = asset;
            SetDone();
        }

        public Object asset { get; }
        public Object[] allAssets => asset == null ? Array.Empty<Object>() : new[] { asset };
    }

    /// <summary>A 128-bit hash written as 32 hex digits.</summary>
    [Serializable]
    public struct Hash128 : IEquatable<Hash128>
    {
        public ulong u64_0, u64_1;

        public Hash128(ulong u64_0, ulong u64_1)
        {
            this.u64_0 = u64_0;
            this.u64_1 = u64_1;
        }

        public bool isValid => u64_0 != 0 || u64_1 != 0;

        /// <summary>The first 32 hex digits; anything unreadable gives the zero hash.</summary>
        public static Hash128 Parse(string hashString)
        {
            var s = (hashString ?? "").Trim().PadRight(32, '0');
            if (!ulong.TryParse(s.Substring(0, 16), System.Globalization.NumberStyles.HexNumber, null, out var a)
                || !ulong.TryParse(s.Substring(16, 16), System.Globalization.NumberStyles.HexNumber, null, out var b))
                return default;
            return new Hash128(a, b);
        }

        public override string ToString() => u64_0.ToString("x16") + u64_1.ToString("x16");
        public bool Equals(Hash128 o) => u64_0 == o.u64_0 && u64_1 == o.u64_1;
        public override bool Equals(object o) => o is Hash128 h && Equals(h);
        public override int GetHashCode() => HashCode.Combine(u64_0, u64_1);
        public static bool operator ==(Hash128 a, Hash128 b) => a.Equals(b);
        public static bool operator !=(Hash128 a, Hash128 b) => !a.Equals(b);
    }
}
