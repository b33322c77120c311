// Stand-in for the game's content (locations, map bundles, UI theme, app release), generated at start-up; not the real content.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// Everything the metaserver hands out as content: the location list, map bundles in the
    /// engine stand-in's JSON bundle format, the content catalog, the UI theme with blank
    /// backgrounds and the latest app release. Files are kept in memory by URL path.
    /// </summary>
    public sealed class Content
    {
        public sealed class MapDef
        {
            public string Slug, Type, Name, Description, Ground;
            public int Width, Height, MinLevel, MaxPlayers;

            /// <summary>World positions of spawn_player_1..4 (cell size 1, origin at cell 0,0).</summary>
            public (float X, float Y)[] Spawns => new[]
            {
                (4.5f, 4.5f), (Width - 4.5f, 4.5f), (4.5f, Height - 4.5f), (Width - 4.5f, Height - 4.5f)
            };
        }

        public static readonly MapDef[] Maps =
        {
            new MapDef { Slug = "shelter", Type = "shelter", Name = "Убежище", Description = "Ваш дом между рейдами.", Ground = "floor", Width = 40, Height = 30, MinLevel = 1, MaxPlayers = 1 },
            new MapDef { Slug = "birch_grove", Type = "raid_offline", Name = "Берёзовая роща", Description = "Тихая роща: дерево, руда, травы.", Ground = "grass", Width = 48, Height = 36, MinLevel = 1, MaxPlayers = 1 },
            new MapDef { Slug = "dark_forest", Type = "raid", Name = "Тёмный бор", Description = "Редкие ресурсы и ключи.", Ground = "forest_floor", Width = 64, Height = 48, MinLevel = 2, MaxPlayers = 8 },
            new MapDef { Slug = "abandoned_mine", Type = "raid", Name = "Заброшенная шахта", Description = "Кристаллы и легендарные находки.", Ground = "stone", Width = 40, Height = 40, MinLevel = 3, MaxPlayers = 6 },
            new MapDef { Slug = "raid_field", Type = "raid", Name = "Поле", Description = "Открытое поле для совместного рейда.", Ground = "dirt", Width = 56, Height = 40, MinLevel = 1, MaxPlayers = 12 }
        };

        /// <summary>A blank 1x1 dark RGB PNG, the placeholder art of every theme background.</summary>
        private static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGMQkdAAAACYAFWND3SNAAAAAElFTkSuQmCC");

        public static readonly string[] ThemeBackgrounds = { "auth", "hub", "loading", "profile", "results", "character_silhouette" };

        public readonly Dictionary<string, (byte[] Bytes, string Type)> Files = new Dictionary<string, (byte[], string)>();
        public readonly string CatalogJson;
        public readonly string ThemeJson;
        public readonly string LatestVersion;

        public Content(string latestVersion)
        {
            LatestVersion = latestVersion;
            var bundles = new JsonArray();
            var maps = new JsonArray();
            var tileNames = Maps.Select(m => m.Ground).Append("wall").Distinct().ToArray();
            var palette = Node("tile_palette", 0, 0, new JsonArray(), tileNames.Select(t =>
                Node(t, 0, 0, new JsonArray(new JsonObject { ["type"] = "SpriteRenderer", ["sprite"] = t }))).ToArray());
            bundles.Add(Bundle("shared_tiles", new string[0], Asset("tile_palette", palette)));
            foreach (var map in Maps)
            {
                var name = "map_" + map.Slug;
                bundles.Add(Bundle(name, new[] { "shared_tiles" }, Asset(name, MapRoot(map))));
                maps.Add(new JsonObject { ["slug"] = map.Slug, ["location_slug"] = map.Slug, ["bundle_name"] = name, ["entry_asset"] = name });
            }
            var catalogHash = Md5(string.Join(",", bundles.Select(b => b["platforms"]["windows"]["hash"].ToString())));
            CatalogJson = new JsonObject
            {
                ["version"] = "1." + Convert.ToInt32(catalogHash.Substring(0, 6), 16),
                ["catalog_hash"] = catalogHash, ["maps"] = maps, ["bundles"] = bundles
            }.ToJsonString();

            var backgrounds = new JsonObject();
            for (int i = 0; i < ThemeBackgrounds.Length; i++)
            {
                var path = $"/ui-theme/backgrounds/{ThemeBackgrounds[i]}.png";
                Files[path] = (BlankPng, "image/png");
                backgrounds[ThemeBackgrounds[i]] = Program.MetaUrl + path;
            }
            ThemeJson = new JsonObject
            {
                ["version"] = 1 + Convert.ToInt32(Md5(backgrounds.ToJsonString()).Substring(0, 5), 16), ["name"] = "Stand-in theme",
                ["backgrounds"] = backgrounds
            }.ToJsonString(Program.Json);
        }

        public static MapDef Map(string slug) => Maps.First(m => m.Slug == slug);

        public static object Location(MapDef m) => new
        {
            slug = m.Slug, type = m.Type, name = m.Name, description = m.Description,
            is_available = true, min_level = m.MinLevel, max_players = m.MaxPlayers
        };

        /// <summary>The release announced by /downloads/latest.</summary>
        public object Latest() => new
        {
            data = new { windows = new { version = LatestVersion, url = $"{Program.MetaUrl}/downloads/game-{LatestVersion}-windows.zip" } }
        };

        /// <summary>
        /// A Tiled-style map: root with SuperMap, a Grid child holding the ground and collision
        /// tilemap layers (walls on the border) and an object layer with the spawn_player_N markers.
        /// </summary>
        private static JsonObject MapRoot(MapDef m)
        {
            int w = m.Width, h = m.Height;
            var spawns = m.Spawns.Select((s, i) => Node($"spawn_player_{i + 1}", s.X, s.Y, new JsonArray())).ToArray();
            var grid = Node("Grid", 0, 0, new JsonArray(new JsonObject { ["type"] = "Grid", ["cellSize"] = Vec(1, 1, 0) }),
                Layer("ground", 0, Rect(m.Ground, 0, 0, w, h)),
                Layer("collision", 1, Rect("wall", 0, 0, w, 1), Rect("wall", 0, h - 1, w, 1), Rect("wall", 0, 1, 1, h - 2), Rect("wall", w - 1, 1, 1, h - 2)),
                Node("objects", 0, 0, new JsonArray(), spawns));
            return Node(m.Slug, 0, 0, new JsonArray(new JsonObject
            {
                ["type"] = "SuperMap", ["width"] = w, ["height"] = h, ["tileWidth"] = 16, ["tileHeight"] = 16,
                ["version"] = "1.10", ["tiledVersion"] = "1.10"
            }), grid);
        }

        private static JsonObject Layer(string name, int order, params JsonObject[] rects) => Node(name, 0, 0, new JsonArray(
            new JsonObject { ["type"] = "Tilemap", ["tiles"] = new JsonArray(rects) },
            new JsonObject { ["type"] = "TilemapRenderer", ["sortingOrder"] = order }));

        private static JsonObject Rect(string tile, int x, int y, int w, int h) =>
            new JsonObject { ["tile"] = tile, ["x"] = x, ["y"] = y, ["w"] = w, ["h"] = h };

        private static JsonArray Vec(params float[] values) => new JsonArray(values.Select(v => (JsonNode)v).ToArray());

        private static JsonObject Node(string name, float x, float y, JsonArray components, params JsonObject[] children) => new JsonObject
        {
            ["name"] = name, ["active"] = true, ["position"] = Vec(x, y, 0), ["components"] = components,
            ["children"] = new JsonArray(children)
        };

        private static JsonObject Asset(string name, JsonObject root) => new JsonObject { ["name"] = name, ["root"] = root };

        /// <summary>Writes the bundle file and returns its catalog entry (URL, hash and size from the bytes).</summary>
        private JsonObject Bundle(string name, string[] dependsOn, params JsonObject[] assets)
        {
            var bytes = Encoding.UTF8.GetBytes(new JsonObject { ["assets"] = new JsonArray(assets) }.ToJsonString());
            var path = $"/content/bundles/{name}.bundle";
            Files[path] = (bytes, "application/octet-stream");
            var info = new JsonObject { ["url"] = Program.MetaUrl + path, ["hash"] = Md5(bytes), ["size"] = bytes.LongLength };
            return new JsonObject
            {
                ["name"] = name, ["depends_on"] = new JsonArray(dependsOn.Select(d => (JsonNode)d).ToArray()),
                ["platforms"] = new JsonObject { ["windows"] = info }
            };
        }

        internal static string Md5(string text) => Md5(Encoding.UTF8.GetBytes(text));

        private static string Md5(byte[] bytes) => Convert.ToHexStringLower(MD5.HashData(bytes));
    }
}
