/*
 * Writes diagnostic reports under one shared tag about a loaded asset bundle and about an
 * instantiated tiled map, and both reports are gated by the static EnableLogs switch. The bundle
 * report makes several passes over the bundle's asset names. It counts main assets by type, then
 * counts assets plus sub-assets by type while printing textures and import errors, then summarizes
 * sprite coverage for tilesets, and finally lists up to 40 names. The map report covers the root's
 * SuperMap header, each Tilemap's cells, each TilemapRenderer's material and sorting, the first
 * texture found behind a tile sprite, and up to five SpriteRenderers. Both reports expand
 * ImportErrors through the shared private LogImportErrors.
 */
using System.Collections.Generic;
using Common.Logging;
using SuperTiled2Unity;
using UnityEngine;
using UnityEngine.Tilemaps;
using Logger = Common.Logging.Logger;

namespace Maps
{
    public static class MapDebugLogger
    {
        /// <summary>
        /// Public and mutable: setting it to false makes both public methods return at entry.
        /// LogImportErrors has no check of its own and is reached only through them.
        /// </summary>
        public static bool EnableLogs = true;
        private const string TAG = "MapDebug";

        public static void LogBundleContents(AssetBundle bundle)
        {
            // Returns before any asset is loaded when logging is off or there is no bundle.
            if (!EnableLogs || bundle == null) return;

            var names = bundle.GetAllAssetNames();
            Logger.Info($"--- Bundle '{bundle.name}' contents: {names.Length} main assets ---", TAG);

            // Keyed by runtime type name; a name whose load returns null is counted under "null".
            var stats = new Dictionary<string, int>();
            foreach (var name in names)
            {
                var obj = bundle.LoadAsset<Object>(name);
                var type = obj != null ? obj.GetType().Name : "null";
                // The first sighting of a type seeds zero so the increment works; three textures
                // end up as "Texture2D: 3".
                if (!stats.ContainsKey(type)) stats[type] = 0;
                stats[type]++;
            }
            foreach (var kv in stats)
                Logger.Info($"  {kv.Key}: {kv.Value}", TAG);

            int totalWithSubs = 0;
            var subStats = new Dictionary<string, int>();
            foreach (var name in names)
            {
                // This pass also includes sub-assets, so a texture with sliced sprites counts the
                // texture and each sprite. The total can therefore exceed the main-asset count
                // printed above.
                var allAtPath = bundle.LoadAssetWithSubAssets(name);
                if (allAtPath == null) continue;
                foreach (var obj in allAtPath)
                {
                    if (obj == null) continue;
                    var type = obj.GetType().Name;
                    if (!subStats.ContainsKey(type)) subStats[type] = 0;
                    subStats[type]++;
                    totalWithSubs++;

                    // Every texture, main asset or sub-asset, gets its size and format printed as
                    // it is met, before the per-type totals.
                    if (obj is Texture2D tex)
                        Logger.Info($"  Texture2D '{tex.name}': {tex.width}x{tex.height}, " +
                                    $"format={tex.format}", TAG);

                    // Import errors stored in the bundle are expanded inline at the point they are
                    // found, so their warnings appear ahead of the sub-asset summary.
                    if (obj is ImportErrors ie)
                    {
                        Logger.Warning($"Bundle '{bundle.name}' содержит ImportErrors — расшифровка:", TAG);
                        LogImportErrors(ie);
                    }
                }
            }
            Logger.Info($"--- including sub-assets: {totalWithSubs} total ---", TAG);
            foreach (var kv in subStats)
                Logger.Info($"  {kv.Key}: {kv.Value}", TAG);

            foreach (var name in names)
            {
                // This third pass only reports tilesets; other asset types are skipped.
                var obj = bundle.LoadAsset(name);
                if (obj is SuperTileset st)
                {
                    // A missing tile list gives tileCount=0 with both sprite counts at zero. Null
                    // entries count toward tileCount but toward neither sprite count, so
                    // withSprite plus withoutSprite can be less than tileCount.
                    int totalTiles = st.m_Tiles?.Count ?? 0;
                    int withoutSprite = 0;
                    int withSprite = 0;
                    if (st.m_Tiles != null)
                    {
                        foreach (var t in st.m_Tiles)
                        {
                            if (t == null) continue;
                            if (t.m_Sprite == null) withoutSprite++;
                            else withSprite++;
                        }
                    }
                    Logger.Info($"SuperTileset '{st.name}': tileCount={totalTiles}, " +
                                $"withSprite={withSprite}, withoutSprite={withoutSprite}", TAG);
                }
            }

            // The name listing is capped at 40 entries; with 55 names, entries 0 to 39 are logged
            // and then "... and 15 more".
            var preview = Mathf.Min(40, names.Length);
            for (int i = 0; i < preview; i++)
                Logger.Debug($"  asset[{i}]: {names[i]}", TAG);
            if (names.Length > preview)
                Logger.Debug($"  ... and {names.Length - preview} more", TAG);
        }

        public static void LogInstantiatedMap(GameObject mapRoot)
        {
            if (!EnableLogs || mapRoot == null) return;

            Logger.Info($"--- Map '{mapRoot.name}' instance check ---", TAG);

            var superMap = mapRoot.GetComponent<SuperMap>();
            // Without a SuperMap on the root itself, the header line and the import-error
            // expansion are both skipped.
            if (superMap != null)
            {
                Logger.Info($"SuperMap: version={superMap.m_Version}, tiled={superMap.m_TiledVersion}, " +
                            $"size={superMap.m_Width}x{superMap.m_Height}, " +
                            $"tile={superMap.m_TileWidth}x{superMap.m_TileHeight}, " +
                            $"importErrors='{superMap.m_ImportErrors}'", TAG);
                // The header above only interpolates the errors object as text; this call writes
                // one warning per recorded problem.
                LogImportErrors(superMap.m_ImportErrors);
            }

            // Passing true includes inactive children, so disabled layers are still reported.
            var tilemaps = mapRoot.GetComponentsInChildren<Tilemap>(true);
            Logger.Info($"Tilemaps found: {tilemaps.Length}", TAG);
            foreach (var tm in tilemaps)
            {
                var bounds = tm.cellBounds;
                int tiles = 0;
                int nullSpriteCount = 0;
                int validCount = 0;
                // Cell bounds have exclusive maxima and only the z=0 plane is scanned. A tile
                // whose sprite is null counts in nullSprites, which separates empty-sprite tiles
                // from missing tiles.
                for (int x = bounds.xMin; x < bounds.xMax; x++)
                for (int y = bounds.yMin; y < bounds.yMax; y++)
                {
                    var pos = new Vector3Int(x, y, 0);
                    var tile = tm.GetTile(pos);
                    if (tile == null) continue;
                    tiles++;
                    var sprite = tm.GetSprite(pos);
                    if (sprite == null) nullSpriteCount++;
                    else validCount++;
                }
                Logger.Info($"  Tilemap '{tm.name}': bounds={bounds.size}, tiles={tiles}, " +
                            $"validSprites={validCount}, nullSprites={nullSpriteCount}", TAG);
            }

            var renderers = mapRoot.GetComponentsInChildren<TilemapRenderer>(true);
            Logger.Info($"TilemapRenderers found: {renderers.Length}", TAG);
            foreach (var r in renderers)
            {
                var mat = r.sharedMaterial;
                var matName = mat != null ? mat.name : "<null>";
                // A shader name is only read when a material exists, so a renderer without a
                // material reports both placeholders.
                var shaderName = mat != null && mat.shader != null ? mat.shader.name : "<no shader>";
                var sortLayer = r.sortingLayerName;
                var sortOrder = r.sortingOrder;
                Logger.Info($"  TilemapRenderer '{r.name}': mat='{matName}', shader='{shaderName}', " +
                            $"sortLayer='{sortLayer}', sortOrder={sortOrder}, mode={r.mode}", TAG);
            }

            // Finds the first sprite texture in scan order. The loop conditions stop both inner
            // loops once it is set, and the break stops the outer loop, so only one texture is
            // reported even if tiles use several.
            Texture2D atlasTex = null;
            foreach (var tm in tilemaps)
            {
                var b = tm.cellBounds;
                for (int x = b.xMin; x < b.xMax && atlasTex == null; x++)
                for (int y = b.yMin; y < b.yMax && atlasTex == null; y++)
                {
                    var sprite = tm.GetSprite(new Vector3Int(x, y, 0));
                    if (sprite != null && sprite.texture != null) atlasTex = sprite.texture;
                }
                if (atlasTex != null) break;
            }
            if (atlasTex != null)
            {
                Logger.Info($"Atlas texture: name='{atlasTex.name}', size={atlasTex.width}x{atlasTex.height}, " +
                            $"filterMode={atlasTex.filterMode}, format={atlasTex.format}, " +
                            $"mips={atlasTex.mipmapCount}, aniso={atlasTex.anisoLevel}, wrap={atlasTex.wrapMode}", TAG);
            }
            else
            {
                // Also reached when the map has no tilemaps at all.
                Logger.Warning("Atlas texture не найдена ни в одном tilemap (нет валидных спрайтов?)", TAG);
            }

            var sprites = mapRoot.GetComponentsInChildren<SpriteRenderer>(true);
            // The SpriteRenderer section is omitted entirely when there are none.
            if (sprites.Length > 0)
            {
                Logger.Info($"SpriteRenderers found: {sprites.Length}", TAG);
                int preview = Mathf.Min(5, sprites.Length);
                for (int i = 0; i < preview; i++)
                {
                    var sr = sprites[i];
                    var spr = sr.sprite;
                    // Despite its name, texName holds the sprite's name; the backing texture's
                    // name is in backTex.
                    var texName = spr != null ? spr.name : "<null>";
                    var backTex = spr != null && spr.texture != null ? spr.texture.name : "<null>";
                    Logger.Info($"  SpriteRenderer[{i}] '{sr.name}': sprite='{texName}', " +
                                $"texture='{backTex}', isVisible={sr.isVisible}", TAG);
                }
                if (sprites.Length > preview)
                    Logger.Debug($"  ... and {sprites.Length - preview} more SpriteRenderers", TAG);
            }

            Logger.Info($"--- end Map '{mapRoot.name}' check ---", TAG);
        }

        private static void LogImportErrors(ImportErrors errors)
        {
            // A null argument is logged as an info line rather than a warning, so maps without
            // errors still show an explicit entry.
            if (errors == null)
            {
                Logger.Info("ImportErrors: <none>", TAG);
                return;
            }
            // Each per-item category writes one warning per entry. The last three string lists are
            // each joined into a single line and only logged when non-empty.
            foreach (var e in errors.m_WrongTextureSizes)
                Logger.Warning($"ImportError/WrongTextureSize: '{e.m_TextureAssetPath}' " +
                               $"expected={e.m_ExpectedWidth}x{e.m_ExpectedHeight} (из .tsx), " +
                               $"actual={e.m_ActualWidth}x{e.m_ActualHeight} (фактич. PNG). " +
                               $"→ весь тайлсет проваливается в bad-tile.", TAG);
            foreach (var e in errors.m_MissingDependencies)
                Logger.Warning($"ImportError/MissingDependency: '{e}'", TAG);
            foreach (var e in errors.m_ErrorsInAssetDependencies)
                Logger.Warning($"ImportError/DependencyError: '{e.m_DependencyAssetPath}' → " +
                               $"{string.Join("; ", e.m_Reasons)}", TAG);
            foreach (var e in errors.m_WrongPixelsPerUnits)
                Logger.Warning($"ImportError/WrongPPU: '{e.m_DependencyAssetPath}' " +
                               $"dependencyPPU={e.m_DependencyPPU}, expectingPPU={e.m_ExpectingPPU}", TAG);
            foreach (var e in errors.m_MissingTileSprites)
                Logger.Warning($"ImportError/MissingTileSprites: '{e.m_TextureAssetPath}' " +
                               $"count={e.m_MissingSprites.Count}", TAG);
            foreach (var e in errors.m_GenericErrors)
                Logger.Warning($"ImportError/Generic: {e}", TAG);
            if (errors.m_MissingTags.Count > 0)
                Logger.Warning($"ImportError/MissingTags: {string.Join(", ", errors.m_MissingTags)}", TAG);
            if (errors.m_MissingLayers.Count > 0)
                Logger.Warning($"ImportError/MissingLayers: {string.Join(", ", errors.m_MissingLayers)}", TAG);
            if (errors.m_MissingSortingLayers.Count > 0)
                Logger.Warning($"ImportError/MissingSortingLayers: {string.Join(", ", errors.m_MissingSortingLayers)}", TAG);
        }
    }
}
