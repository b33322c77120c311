namespace Models
{
    /// <summary>
    /// GET /matchmaking/status data: status is "queued", "ready" or "not_queued".
    /// </summary>
    public class MatchmakingStatus
    {
        public string status;
    }

    /// <summary>
    /// POST /matchmaking/accept data: the Nakama match to join and the join metadata.
    /// </summary>
    public class AcceptMatchResponse
    {
        public string nakama_match_id;
        public string session_token;
        public string session_id;
    }

    /// <summary>GET /results/{sessionId}: {"data": {...}}.</summary>
    public class RaidResultResponse
    {
        public RaidResult data;
    }

    /// <summary>
    /// The server's summary of one raid: outcome "extracted", "died" or anything else (missing).
    /// </summary>
    public class RaidResult
    {
        public string outcome;
        public int coins_gained;
    }
}
