using System.Threading.Tasks;

namespace Interfaces
{
    /// <summary>
    /// Interface for networking manager - abstraction for networking operations
    /// Allows for testing with mocks and future replacement without affecting dependent code
    /// </summary>
    public interface INetworkingManager
    {
        /// <summary>
        /// Current networking connection state
        /// </summary>
        NetworkConnectionState ConnectionState { get; }
        
        /// <summary>
        /// Current match ID if in a match
        /// </summary>
        string CurrentMatchId { get; }
        
        /// <summary>
        /// Set current match ID without triggering connection logic.
        /// Used when receiving match from external source (e.g., RpcEntryController).
        /// </summary>
        void SetCurrentMatchId(string matchId);
        
        /// <summary>
        /// Event triggered when connection state changes
        /// </summary>
        event System.Action<NetworkConnectionState> OnConnectionStateChanged;
        
        /// <summary>
        /// Initialize networking manager and authenticate
        /// </summary>
        Task<bool> InitializeAsync();
        
        /// <summary>
        /// Dispose networking resources
        /// </summary>
        void Dispose();
    }
    
    /// <summary>
    /// Network connection state
    /// </summary>
    public enum NetworkConnectionState
    {
        /// <summary>
        /// Disconnected is the first member and therefore the default value of a
        /// NetworkConnectionState field.
        /// </summary>
        Disconnected,
        Connecting,
        Connected,
        /// <summary>
        /// InMatch follows Connected, so a match is only entered over an established connection.
        /// </summary>
        InMatch,
        Error,
        /// <summary>
        /// Leaving comes after Error, so the numeric order does not follow the connection
        /// lifecycle; compare states by name, not by value.
        /// </summary>
        Leaving
    }
}
