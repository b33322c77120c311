namespace Network.MatchEvents
{
    /// <summary>
    /// Common interface for all match event processors.
    /// </summary>
    public interface IMatchEventProcessor
    {
        /// <summary>
        /// Process protobuf-encoded match event data and update game state.
        /// </summary>
        void Process(byte[] data);
    }
}
