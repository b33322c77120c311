// Stand-in for UnityEngine.Grid and UnityEngine.Tilemaps (tiles kept in a dictionary; engine stand-in, not Unity).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Grid : Behaviour
    {
        public Vector3 cellSize { get; set; }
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

        /// <summary>The bounds of the placed tiles (always compressed in the stand-in).</summary>
        public BoundsInt cellBounds
        {
            get
            {
                if (tiles.Count == 0)
                {
                    return new BoundsInt();
                }
                int x0 = tiles.Keys.Min(p => p.x), y0 = tiles.Keys.Min(p => p.y), z0 = tiles.Keys.Min(p => p.z);
                return new BoundsInt(x0, y0, z0, tiles.Keys.Max(p => p.x) - x0 + 1, tiles.Keys.Max(p => p.y) - y0 + 1, tiles.Keys.Max(p => p.z) - z0 + 1);
            }
        }

        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null)
            {
                tiles.Remove(position);
            }
            else
            {
                tiles[position] = tile;
            }
        }

        public TileBase GetTile(Vector3Int position) => tiles.GetValueOrDefault(position);
        public Sprite GetSprite(Vector3Int position) => GetTile(position)?.TileSprite;
        public int GetUsedTilesCount() => tiles.Values.Distinct().Count();
        public void CompressBounds() { }
    }

    public class TilemapRenderer : Renderer
    {
        public enum Mode { Chunk }

        public Mode mode { get; set; }
    }
}
