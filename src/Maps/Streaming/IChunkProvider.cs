using System.Threading.Tasks;
using UnityEngine;

namespace Maps.Streaming
{
    /// <summary>
    /// Chunk coordinates are in chunk units, so world position is chunkCoord times ChunkSize; with
    /// a ChunkSize of 512, chunk (2, -1) starts at (1024, -512).
    /// </summary>
    public interface IChunkProvider
    {
        /// <summary>
        /// Size of one chunk in units (e.g. 512).
        /// </summary>
        int ChunkSize { get; }

        /// <summary>
        /// Load chunk content and bind it to provided root transform. Already parented under root.
        /// </summary>
        Task<GameObject> LoadChunkAsync(Vector2Int chunkCoord);

        /// <summary>
        /// Should release chunk content. Do not destroy root transform.
        /// </summary>
        void UnloadChunk(Vector2Int chunkCoord, GameObject chunkGO);
    }
}
