// Stand-in for UnityEngine.Grid and UnityEngine.Tilemaps (tiles kept in a dictionary; engine stand-in, not Unity).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Grid : Behaviour
    {
        public Vector3 cellSize { get; set; } = new Vector3(1, 1, 0);
    }
}

namespace UnityEngine.Tilemaps
{
    public abstract class TileBase : ScriptableObject
    {
        internal virtual Sprite TileSprite => null;
    }

    public class Tile : TileBase
    {
        public Sprite sprite { get; set; }
        internal override Sprite TileSprite => sprite;
    }

    public class Tilemap : Behaviour
    {
        private Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();
        private BoundsInt? bounds;

        /// <summary>The bounds of the placed tiles (always compressed in the stand-in).</summary>
        public BoundsInt cellBounds
        {
            get
            {
                if (bounds == null)
                {
                    if (tiles.Count == 0)
                    {
                        bounds = new BoundsInt();
                    }
                    else
                    {
                        int x0 = int.MaxValue, y0 = int.MaxValue, z0 = int.MaxValue, x1 = int.MinValue, y1 = int.MinValue, z1 = int.MinValue;
                        foreach (var p in tiles.Keys)
                        {
                            x0 = Mathf.Min(x0, p.x); y0 = Mathf.Min(y0, p.y); z0 = Mathf.Min(z0, p.z);
                            x1 = Mathf.Max(x1, p.x); y1 = Mathf.Max(y1, p.y); z1 = Mathf.Max(z1, p.z);
                        }
                        bounds = new BoundsInt(x0, y0, z0, x1 - x0 + 1, y1 - y0 + 1, z1 - z0 + 1);
                    }
                }
                return bounds.Value;
            }
        }

        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null) tiles.Remove(position);
            else tiles[position] = tile;
            bounds = null;
        }

        public TileBase GetTile(Vector3Int position) => tiles.TryGetValue(position, out var t) ? t : null;
        public bool HasTile(Vector3Int position) => tiles.ContainsKey(position);
        public Sprite GetSprite(Vector3Int position) => GetTile(position)?.TileSprite;
        public int GetUsedTilesCount() => new HashSet<TileBase>(tiles.Values).Count;
        public void CompressBounds() => bounds = null;
    }

    public class TilemapRenderer : Renderer
    {
        public enum Mode { Chunk, Individual, SRPBatch }

        public Mode mode { get; set; } = Mode.Chunk;
    }
}
