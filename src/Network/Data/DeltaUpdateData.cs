using System;
using UnityEngine;

namespace Network.Data
{
    /// <summary>
    /// DELTA_UPDATE (op 12) and WORLD_SNAPSHOT (op 23) payload. JSON: {"players": [PlayerPositionUpdate...]}.
    /// </summary>
    [Serializable]
    public class DeltaUpdateData
    {
        public PlayerPositionUpdate[] players;

        public string ToJson() => JsonUtility.ToJson(this);
    }
}
