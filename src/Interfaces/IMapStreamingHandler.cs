namespace Interfaces
{
    /// <summary>
    /// Creates a map streamer for every loaded map; injecting it builds it before the first map.
    /// </summary>
    public interface IMapStreamingHandler
    {
        bool Verbose { get; set; }
    }
}
