namespace Interfaces
{
    /// <summary>
    /// Dispatches received match state to the event processors while in a match.
    /// Not IDisposable on purpose: Dispose is called by the matchmaking service only.
    /// </summary>
    public interface IMatchEventHandler
    {
        void Initialize();
        void Dispose();
    }
}
