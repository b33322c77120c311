using System.Threading.Tasks;
using System.Collections.Generic;
using Network;

namespace Interfaces
{
    /// <summary>
    /// Interface for matchmaking service - handles matchmaking logic and state management
    /// </summary>
    public interface IMatchmakingService
    {
        /// <summary>
        /// Current matchmaking state
        /// </summary>
        MatchmakingState State { get; }
        
        /// <summary>
        /// Current match data if in a match
        /// </summary>
        MatchData CurrentMatch { get; }
        
        /// <summary>
        /// Number of players in the current match
        /// </summary>
        int PlayerCount { get; }
        
        /// <summary>
        /// Event triggered when matchmaking state changes
        /// </summary>
        event System.Action<MatchmakingState> OnStateChanged;
        
        /// <summary>
        /// Event triggered when a match is joined
        /// </summary>
        event System.Action<MatchData> OnMatchJoined;
        
        /// <summary>
        /// Event triggered when a match is left
        /// </summary>
        event System.Action<string> OnMatchLeft;
        
        /// <summary>
        /// Join or create a match
        /// </summary>
        /// <param name="matchId">Optional specific match ID to join</param>
        /// <param name="metadata">Optional match metadata for filtering</param>
        /// <returns>True if successful</returns>
        Task<bool> JoinMatchAsync(string matchId = null, IDictionary<string, string> metadata = null);
        
        /// <summary>
        /// Leave the current match
        /// </summary>
        Task LeaveMatchAsync();
        
        /// <summary>
        /// Get list of available matches
        /// </summary>
        Task<MatchData[]> GetAvailableMatchesAsync();
        
        /// <summary>
        /// Check if currently in a match
        /// </summary>
        bool IsInMatch();
        
        /// <summary>
        /// Get local player ID
        /// </summary>
        string GetLocalPlayerId();
    }
    
    /// <summary>
    /// Matchmaking state
    /// </summary>
    public enum MatchmakingState
    {
        /// <summary>
        /// Idle is the first member, so a default-initialised MatchmakingState reads as Idle until
        /// a service sets it.
        /// </summary>
        Idle,
        /// <summary>
        /// Searching, Creating and Joining are transitional, so IsInMatch should be true only once
        /// State reaches InMatch.
        /// </summary>
        Searching,
        Creating,
        Joining,
        InMatch,
        /// <summary>
        /// Leaving is distinct from Idle so callers can tell a leave in progress from having no
        /// match at all.
        /// </summary>
        Leaving,
        /// <summary>
        /// Error is the last member; reordering or inserting values changes the numbers of any
        /// state stored or compared as an int.
        /// </summary>
        Error
    }
}
