// Stand-in for UnityEngine.Grid and UnityEngine.Tilemaps (tiles kept in a dictionary; engine stand-in, not Unity).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Grid : Behaviour
    {
        /// <summary>
        /// Starts at zero here; a new Unity Grid has a cell size of 1, 1, 0.
        /// </summary>
        public Vector3 cellSize { get; set; }
    }

    /// <summary>A tile cell's transform; the stand-in only carries it from cell to cell.</summary>
    public struct Matrix4x4
    {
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

    /// <summary>A cell's locks; the stand-in only carries them.</summary>
    public enum TileFlags
    {
        None
    }

    public class Tilemap : Behaviour
    {
        private Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();
        private Dictionary<Vector3Int, TileFlags> flags = new Dictionary<Vector3Int, TileFlags>();
        private Dictionary<Vector3Int, Matrix4x4> matrices = new Dictionary<Vector3Int, Matrix4x4>();
        private Dictionary<Vector3Int, Color> colors = new Dictionary<Vector3Int, Color>();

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
        public TileFlags GetTileFlags(Vector3Int position) => flags.GetValueOrDefault(position);
        public void SetTileFlags(Vector3Int position, TileFlags value) => flags[position] = value;
        public Matrix4x4 GetTransformMatrix(Vector3Int position) => matrices.GetValueOrDefault(position);
        public void SetTransformMatrix(Vector3Int position, Matrix4x4 value) => matrices[position] = value;
        public Color GetColor(Vector3Int position) => colors.GetValueOrDefault(position, Color.white);
        public void SetColor(Vector3Int position, Color value) => colors[position] = value;
        public Sprite GetSprite(Vector3Int position) => GetTile(position)?.TileSprite;
        public int GetUsedTilesCount() => tiles.Values.Distinct().Count();
        /// <summary>
        /// Does nothing, as cellBounds is worked out from the placed tiles on each read; Unity
        /// keeps bounds that shrink only when this is called.
        /// </summary>
        public void CompressBounds() { }
    }

    public class TilemapRenderer : Renderer
    {
        public enum Mode { Chunk }

        public Mode mode { get; set; }
    }
}
