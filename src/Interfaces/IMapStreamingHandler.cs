namespace Interfaces
{
    /// <summary>
    /// Creates a map streamer for every loaded map; injecting it builds it before the first map.
    /// </summary>
    public interface IMapStreamingHandler
    {
        bool Verbose { get; set; }
        int ChunkSize { get; set; }
        int Radius { get; set; }
        string CollisionLayerName { get; set; }
        bool Enabled { get; set; }
    }
}
