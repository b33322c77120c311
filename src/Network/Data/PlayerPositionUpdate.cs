using System;
using UnityEngine;

namespace Network.Data
{
    /// <summary>
    /// Server state of one player inside a delta update or world snapshot.
    /// JSON: {"user_id": "...", "position": {"x": 1, "y": 2}, "health": 100, "is_running": false, "sequence": 7}.
    /// </summary>
    [Serializable]
    public class PlayerPositionUpdate
    {
        public string user_id;
        public Vector2 position;
        public float health;
        public bool is_running;
        /// <summary>Last ClientInputData.sequence the server applied for this player (0 if none).</summary>
        public int sequence;
    }
}
