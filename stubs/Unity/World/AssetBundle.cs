// Stand-in for UnityEngine.AssetBundle and Hash128; a bundle file is JSON in the stand-in's own format (engine stand-in, not Unity).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using SuperTiled2Unity;
using UnityEngine.Tilemaps;

namespace UnityEngine
{
    /// <summary>
    /// Named assets, each a GameObject tree built on first load as a template (like a prefab, in no scene)
    /// that callers Instantiate. File format: { "assets": [ { "name", "root": NODE } ] },
    /// NODE = { name, active, position: [x, y, z], components: [ { type: Grid|Tilemap|TilemapRenderer|SpriteRenderer|
    /// SuperMap|SuperCustomProperties, ... } ], children: [NODE] }.
    /// </summary>
    public class AssetBundle : Object
    {
        private static readonly List<AssetBundle> loaded = new List<AssetBundle>();

        private readonly List<(string name, JObject root)> assets = new List<(string, JObject)>();
        private readonly Dictionary<string, GameObject> built = new Dictionary<string, GameObject>();
        private readonly Dictionary<string, Tile> tiles = new Dictionary<string, Tile>();
        private Texture2D atlas;

        /// <summary>Parses and registers a bundle; null with an error text when it is no bundle or its assets are already loaded.</summary>
        internal static AssetBundle Load(byte[] data, string url, out string error)
        {
            error = null;
            var bundle = new AssetBundle { name = Path.GetFileName(new Uri(url).AbsolutePath) };
            try
            {
                foreach (JToken a in JObject.Parse(Encoding.UTF8.GetString(data))["assets"])
                {
                    bundle.assets.Add(((string)a["name"], (JObject)a["root"]));
                }
            }
            catch (Exception)
            {
                error = $"Failed to decompress data for the AssetBundle '{url}'.";
                return null;
            }
            lock (loaded)
            {
                if (loaded.Any(b => b.assets.Any(a => bundle.assets.Any(n => n.name == a.name))))
                {
                    error = $"The AssetBundle '{url}' can't be loaded because another AssetBundle with the same files is already loaded.";
                    return null;
                }
                loaded.Add(bundle);
            }
            return bundle;
        }

        /// <summary>Forgets every loaded bundle (EngineHost.Reset, between tests).</summary>
        internal static void Reset()
        {
            lock (loaded)
            {
                loaded.Clear();
            }
        }

        public string[] GetAllAssetNames() => assets.Select(a => a.name).ToArray();

        public Object LoadAsset(string name) => LoadAsset<Object>(name);

        /// <summary>By name, ignoring case, or by the file name without extension.</summary>
        public T LoadAsset<T>(string name) where T : Object
        {
            var (assetName, root) = assets.FirstOrDefault(a => string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(Path.GetFileNameWithoutExtension(a.name), name, StringComparison.OrdinalIgnoreCase));
            if (root == null)
            {
                return null;
            }
            if (!built.TryGetValue(assetName, out var go))
            {
                built[assetName] = go = EngineHost.BuildAsset(() => Build(root, null));
            }
            // Every built asset is a GameObject, so asking for any other type gives null here,
            // while a Unity bundle can also hold textures, sprites, materials and other asset
            // types.
            return go as T;
        }

        public Object[] LoadAssetWithSubAssets(string name)
        {
            var asset = LoadAsset(name);
            // The array holds only the main asset, whereas Unity also returns its sub-assets, such
            // as the sprites sliced from a texture.
            return asset == null ? Array.Empty<Object>() : new[] { asset };
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => new AssetBundleRequest(LoadAsset<T>(name));

        /// <summary>Releases the bundle; with true, the loaded templates are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            lock (loaded)
            {
                loaded.Remove(this);
            }
            if (unloadAllLoadedObjects)
            {
                foreach (var go in built.Values)
                {
                    DestroyImmediate(go);
                }
            }
            built.Clear();
        }

        private GameObject Build(JObject node, Transform parent)
        {
            var go = new GameObject((string)node["name"]);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            go.transform.localPosition = Vec(node["position"]);
            foreach (JObject c in node["components"])
            {
                AddComponent(go, c);
            }
            foreach (JObject child in node["children"])
            {
                Build(child, go.transform);
            }
            go.SetActive((bool)node["active"]);
            return go;
        }

        private void AddComponent(GameObject go, JObject c)
        {
            switch ((string)c["type"])
            {
                case "Grid":
                    go.AddComponent<Grid>().cellSize = Vec(c["cellSize"]);
                    break;
                case "Tilemap":
                    var tm = go.AddComponent<Tilemap>();
                    foreach (var r in c["tiles"])
                    {
                        Tile tile = TileNamed((string)r["tile"]);
                        int x0 = (int)r["x"], y0 = (int)r["y"];
                        for (int y = y0; y < y0 + (int)r["h"]; y++)
                        {
                            for (int x = x0; x < x0 + (int)r["w"]; x++)
                            {
                                tm.SetTile(new Vector3Int(x, y, 0), tile);
                            }
                        }
                    }
                    break;
                case "TilemapRenderer":
                    go.AddComponent<TilemapRenderer>().sortingOrder = (int)c["sortingOrder"];
                    break;
                case "SpriteRenderer":
                    go.AddComponent<SpriteRenderer>().sprite = BlankSprite((string)c["sprite"]);
                    break;
                case "SuperMap":
                    var map = go.AddComponent<SuperMap>();
                    map.m_Width = (int)c["width"];
                    map.m_Height = (int)c["height"];
                    map.m_TileWidth = (int)c["tileWidth"];
                    map.m_TileHeight = (int)c["tileHeight"];
                    map.m_Version = (string)c["version"];
                    map.m_TiledVersion = (string)c["tiledVersion"];
                    break;
                case "SuperCustomProperties":
                    var props = go.AddComponent<SuperCustomProperties>();
                    foreach (var kv in (JObject)c["properties"])
                    {
                        props.m_Properties.Add(new CustomProperty { m_Name = kv.Key, m_Value = kv.Value.ToString() });
                    }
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
            atlas ??= new Texture2D(16, 16, TextureFormat.RGBA32, false) { name = name + "_atlas" };
            var s = Sprite.Create(atlas, new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f), 16);
            s.name = spriteName;
            return s;
        }

        private static Vector3 Vec(JToken a) => new Vector3((float)a[0], (float)a[1], (float)a[2]);
    }

    /// <summary>Done at once: the asset is loaded when the request is made.</summary>
    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object asset) => this.asset = asset;

        public Object asset { get; }
    }

    /// <summary>A 128-bit hash written as 32 hex digits.</summary>
    public struct Hash128
    {
        private ulong u64_0, u64_1;

        /// <summary>The first 32 hex digits; anything unreadable gives the zero hash.</summary>
        public static Hash128 Parse(string hashString)
        {
            var s = hashString.Trim().PadRight(32, '0');
            ulong.TryParse(s.Substring(0, 16), NumberStyles.HexNumber, null, out var a);
            ulong.TryParse(s.Substring(16, 16), NumberStyles.HexNumber, null, out var b);
            return new Hash128 { u64_0 = a, u64_1 = b };
        }
    }
}
