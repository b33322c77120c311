/*
 * A serializable record of one match's id, map, player counts, player ids, creation time and
 * state, exchanged as JSON through Newtonsoft. The JSON keys are the snake_case names set by the
 * JsonProperty attributes. Both constructors start a match empty, active and stamped with the
 * current UTC time. FromJson turns a parse failure into two logged errors and a fresh default
 * instance instead of an exception.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Network
{
    [Serializable]
    public class MatchData
    {
        [JsonProperty("match_id")]
        public string MatchId;

        [JsonProperty("map_name")]
        public string MapName;

        [JsonProperty("max_players")]
        public int MaxPlayers;

        [JsonProperty("current_players")]
        public int CurrentPlayers;

        [JsonProperty("player_ids")]
        public string[] PlayerIds;

        [JsonProperty("created_at")]
        public DateTime CreatedAt;

        [JsonProperty("is_active")]
        public bool IsActive;

        [JsonProperty("game_state")]
        public string GameState;

        [JsonProperty("game_mode")]
        public string GameMode;

        /// <summary>
        /// Newtonsoft uses this public parameterless constructor when deserializing, so a key
        /// absent from the JSON keeps these defaults; for example, JSON without max_players yields
        /// MaxPlayers 4.
        /// </summary>
        public MatchData()
        {
            MatchId = string.Empty;
            MapName = string.Empty;
            // Same default capacity as the optional maxPlayers argument of the other constructor.
            MaxPlayers = 4;
            CurrentPlayers = 0;
            // An empty array rather than null, so code can read Length or iterate over a newly
            // constructed instance without a null check.
            PlayerIds = new string[0];
            CreatedAt = DateTime.UtcNow;
            IsActive = true;
        }

        public MatchData(string matchId, string mapName, int maxPlayers = 4)
        {
            MatchId = matchId;
            MapName = mapName;
            MaxPlayers = maxPlayers;
            CurrentPlayers = 0;
            PlayerIds = new string[0];
            CreatedAt = DateTime.UtcNow;
            IsActive = true;
        }

        public string ToJson()
        {
            // Newtonsoft, as in FromJson: snake_case keys from JsonProperty, CreatedAt included.
            return JsonConvert.SerializeObject(this);
        }

        public static MatchData FromJson(string json)
        {
            try
            {
                // Используем Newtonsoft.Json для корректной десериализации DateTime
                return JsonConvert.DeserializeObject<MatchData>(json);
            }
            catch (Exception ex)
            {
                Debug.LogError($"[MatchData] Ошибка десериализации: {ex.Message}");
                Debug.LogError($"[MatchData] JSON: {json}");
                // The fallback has an empty MatchId and IsActive true, so a caller that needs to
                // detect a failed parse has to check the id, since nothing is thrown.
                return new MatchData();
            }
        }
    }
}
