using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Logging;
using UnityEngine;
using UnityEngine.Tilemaps;
using Logger = Common.Logging.Logger;

namespace Maps.Streaming
{
    /// <summary>
    /// Чанк-провайдер поверх УЖЕ ЗАГРУЖЕННОЙ карты. Для подземелий/зданий/любых
    /// карт, которые грузятся целиком и не стримятся по чанкам — заполняет чанк
    /// из тайлов source-тайлмапов.
    ///
    /// ЧАНК-ДИСЦИПЛИНА VISUAL: каждый визуальный слой копируется в чанк
    /// ТОЛЬКО в области этого чанка (ChunkSize x ChunkSize тайлов).
    /// Коллизионный слой в чанк не копируется.
    /// </summary>
    public class LoadedMapChunkProvider : MonoBehaviour, IChunkProvider
    {
        // --- параметры ---

        /// <summary>Размер чанка в тайлах (chunk = ChunkSize x ChunkSize).</summary>
        public int ChunkSize { get; private set; } = 32;

        /// <summary>Имя коллизионного слоя. Все прочие видимые слои копируются на чанк.</summary>
        public string CollisionLayerName { get; private set; } = "collision";

        // --- внутреннее состояние ---

        private const string TAG = "LoadedMapChunkProvider";

        private GameObject sourceMap;
        private Tilemap[] visualTilemaps;            // все неколлизионные слои source-карты
        private TilemapRenderer[] visualRenderers;   // рендереры этих слоёв (может быть null)
        private bool ready;

        /// <summary>
        /// Вызывать после загрузки карты.
        ///
        /// Собирает неколлизионные слои source-карты и выключает их рендереры —
        /// видимыми остаются только копии в чанках.
        /// </summary>
        public void Initialize(GameObject sourceMap, int chunkSize, string collisionLayerName)
        {
            // A null map leaves ready false, so LoadChunkAsync keeps yielding until a later call
            // succeeds.
            if (sourceMap == null)
            {
                Logger.Error("Initialize вызван с null source-картой", TAG);
                return;
            }
            this.sourceMap = sourceMap;
            this.ChunkSize = chunkSize;
            // The name must be stored before the filter below, because IsCollisionLayer reads
            // CollisionLayerName.
            this.CollisionLayerName = collisionLayerName;

            // Снапшотим видимые слои этой карты
            var all = sourceMap.GetComponentsInChildren<Tilemap>(includeInactive: true);
            // Hidden (inactive) layers are left out, and so is the layer whose name matches
            // CollisionLayerName, with case ignored, so "Collision" is also excluded.
            var visualList = new List<Tilemap>(all.Length);
            foreach (var tm in all)
            {
                if (tm == null || !tm.gameObject.activeInHierarchy) continue;
                if (IsCollisionLayer(tm)) continue;
                visualList.Add(tm);
            }
            visualTilemaps = visualList.ToArray();

            // Скрываем оригиналы
            visualRenderers = new TilemapRenderer[visualTilemaps.Length];
            for (int i = 0; i < visualTilemaps.Length; i++)
            {
                var tilemapRenderer = visualTilemaps[i].GetComponent<TilemapRenderer>();
                visualRenderers[i] = tilemapRenderer;
                // The source tilemaps stay as tile data for GetTile. Only their drawing is turned
                // off, so each tile is drawn once, by its chunk copy.
                if (tilemapRenderer != null) tilemapRenderer.enabled = false;
            }

            // Set last, so a waiting LoadChunkAsync never reads visualTilemaps or visualRenderers
            // before both arrays are filled.
            ready = true;
            Logger.Info($"Готов: {visualTilemaps.Length} визуальных слоёв из '{sourceMap.name}'", TAG);
        }

        private bool IsCollisionLayer(Tilemap tm)
        {
            return string.Equals(tm.name, CollisionLayerName, System.StringComparison.OrdinalIgnoreCase);
        }

        // ------------------------------------------------------------------
        // IChunkProvider
        // ------------------------------------------------------------------

        public async Task<GameObject> LoadChunkAsync(Vector2Int coord)
        {
            while (!ready) await Task.Yield();

            // The root stays at the world origin. Tiles keep their source cell positions, so the
            // chunk needs no offset.
            var root = new GameObject($"Chunk_{coord.x}_{coord.y}");
            var grid = root.AddComponent<Grid>();
            // One world unit per cell lets MapStreamer divide world position by ChunkSize to get
            // this chunk coordinate.
            grid.cellSize = new Vector3(1, 1, 0);

            // Origin чанка в source-координатах
            int originX = coord.x * ChunkSize;
            // Example: coord (-1, 2) with ChunkSize 32 gives origin (-32, 64), covering x -32..-1
            // and y 64..95.
            int originY = coord.y * ChunkSize;

            // ----------------------------------------------------------------
            // Visual: каждый слой, у которого есть тайлы в области чанка,
            // копируется поэлементно в собственный Tilemap чанка.
            // ----------------------------------------------------------------
            {
                    for (int i = 0; i < visualTilemaps.Length; i++)
                    {
                        var source = visualTilemaps[i];
                        if (source == null) continue;

                        // Layers with no tiles here get no object at all. A layer that does have
                        // tiles is scanned twice: once here and once in the copy loop.
                        if (!HasAnyTilesInRegion(source, originX, originY, ChunkSize)) continue;

                        var visualGO = new GameObject("Layer_" + source.name);
                        visualGO.transform.SetParent(root.transform, false);
                        var tilemap = visualGO.AddComponent<Tilemap>();

                        var renderer = visualGO.AddComponent<TilemapRenderer>();
                        // The index matches visualTilemaps because both arrays were filled in the
                        // same order in Initialize.
                        var srcRenderer = visualRenderers[i];
                        // A source layer without a renderer leaves the copy with default
                        // TilemapRenderer settings.
                        if (srcRenderer != null)
                        {
                            renderer.sortingLayerID = srcRenderer.sortingLayerID;
                            renderer.sortingOrder = srcRenderer.sortingOrder;
                            renderer.sharedMaterial = srcRenderer.sharedMaterial;
                            renderer.mode = srcRenderer.mode;
                        }

                        for (int y = 0; y < ChunkSize; y++)
                        {
                            for (int x = 0; x < ChunkSize; x++)
                            {
                                // Only z = 0 is read, so tiles on other z levels are not copied.
                                var pos = new Vector3Int(originX + x, originY + y, 0);
                                var tile = source.GetTile(pos);
                                if (tile == null) continue;
                                tilemap.SetTile(pos, tile);
                                // The cell's flip, turn and tint go with it; the flags first, so
                                // an unlocked color is taken.
                                tilemap.SetTileFlags(pos, source.GetTileFlags(pos));
                                tilemap.SetTransformMatrix(pos, source.GetTransformMatrix(pos));
                                tilemap.SetColor(pos, source.GetColor(pos));
                            }
                        }
                    }
            }

            return root;
        }

        public void UnloadChunk(Vector2Int coord, GameObject chunkGO)
        {
            // Destroy is deferred to the end of the frame.
            if (chunkGO != null) Destroy(chunkGO);
        }

        // ------------------------------------------------------------------
        // helpers
        // ------------------------------------------------------------------

        private static bool HasAnyTilesInRegion(Tilemap tm, int originX, int originY, int size)
        {
            // The worst case is size * size lookups, e.g. 1024 for size 32, when the region is
            // empty.
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    var pos = new Vector3Int(originX + x, originY + y, 0);
                    if (tm.GetTile(pos) != null) return true; // first presence — exit early
                }
            }
            return false;
        }
    }
}
