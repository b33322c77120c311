using System.Threading.Tasks;
using Network;
using Network.Data;
using Nakama;

namespace Interfaces
{
    /// <summary>
    /// Interface for Nakama Service - abstraction for Nakama backend operations
    /// Allows for testing with mocks and future replacement without affecting dependent code
    /// </summary>
    public interface INakamaService
    {
        /// <summary>
        /// Nakama client instance
        /// </summary>
        IClient Client { get; }
        
        /// <summary>
        /// Current session (null if not authenticated)
        /// </summary>
        ISession Session { get; }
        
        /// <summary>
        /// Socket client for real-time communication (null if not connected)
        /// </summary>
        ISocket SocketClient { get; }
        
        /// <summary>
        /// Whether the service is authenticated
        /// </summary>
        bool IsAuthenticated { get; }

        /// <summary>
        /// OnSocketReady has no arguments, so subscribers must read SocketClient themselves once it
        /// fires; before that it may still be null.
        /// </summary>
        event System.Action OnSocketReady; 
        
        /// <summary>
        /// Authenticate with Nakama
        /// </summary>
        Task<bool> AuthenticateAsync();
        
        /// <summary>
        /// Get game configuration
        /// </summary>
        /// <param name="configType">Type of configuration to retrieve</param>
        Task<string> GetConfigAsync(string configType = "some_config");
        
        /// <summary>
        /// Save player data to storage
        /// </summary>
        /// <param name="collection">Storage collection name</param>
        /// <param name="key">Storage key</param>
        /// <param name="jsonData">JSON string to save</param>
        Task SaveDataAsync(string collection, string key, string jsonData);
        
        /// <summary>
        /// Load player data from storage
        /// </summary>
        /// <param name="collection">Storage collection name</param>
        /// <param name="key">Storage key</param>
        Task<string> LoadDataAsync(string collection, string key);
        
        /// <summary>
        /// Join a match via socket connection
        /// </summary>
        /// <param name="matchId">Match ID to join</param>
        /// <param name="metadata">Optional match metadata for filtering</param>
        Task<IMatch> JoinMatchAsync(string matchId, System.Collections.Generic.IDictionary<string, string> metadata = null);
        
        /// <summary>
        /// Leave current match
        /// </summary>
        /// <param name="matchId">Match ID to leave</param>
        Task<bool> LeaveMatchAsync(string matchId);
        
        /// <summary>
        /// Create a new match
        /// </summary>
        /// <param name="matchId">Match ID</param>
        /// <param name="mapName">Map name for the match</param>
        Task<bool> CreateMatchAsync(string matchId, string mapName = "default");
        
        /// <summary>
        /// Get list of available matches
        /// </summary>
        Task<MatchData[]> GetAvailableMatchesAsync();
        
        /// <summary>
        /// Call remote RPC function (e.g., save_player_data)
        /// </summary>
        /// <param name="rpcName">Name of the RPC function</param>
        /// <param name="payload">Payload to send (will be serialized to JSON)</param>
        Task<string> CallRpcAsync(string rpcName, object payload);
        
        /// <summary>
        /// Send client input to server using the new protocol
        /// </summary>
        /// <param name="matchId">Match ID</param>
        /// <param name="clientInput">Client input data to send</param>
        /// <param name="useBinaryProtocol">Whether to use binary protocol</param>
        Task SendClientInputAsync(string matchId, ClientInputData clientInput, bool useBinaryProtocol);
    }
}
