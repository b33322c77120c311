using Interfaces;
using UnityEngine;

namespace Events
{
    /// <summary>The current Nakama match id changed (null when the match was left).</summary>
    public class MatchIdChangedEvent
    {
        public string MatchId { get; set; }
        public string PreviousMatchId { get; set; }
    }

    /// <summary>A player left the match.</summary>
    public class PlayerLeftEvent
    {
        public string PlayerId { get; set; }
        public string MatchId { get; set; }
    }

    public class NetworkConnectionStateChangedEvent
    {
        public NetworkConnectionState NewState { get; set; }
        public NetworkConnectionState PreviousState { get; set; }
    }

    /// <summary>A map was loaded and instantiated; LocationType is "shelter", "raid" or "raid_offline".</summary>
    public class MapLoadedEvent
    {
        public GameObject MapRoot { get; set; }
        public string LocationSlug { get; set; }
        public string LocationType { get; set; }
    }

    /// <summary>A player object (local or remote) was spawned.</summary>
    public class PlayerSpawnedEvent
    {
        public string PlayerId { get; set; }
        public Vector2 Position { get; set; }
        public bool IsLocalPlayer { get; set; }
        public Transform PlayerTransform { get; set; }
    }

    /// <summary>Published just before the local player object is destroyed.</summary>
    public class LocalPlayerDespawnedEvent
    {
        public string PlayerId { get; set; }
    }

    /// <summary>The player asked to enter the raid of a shelter raid zone.</summary>
    public class RaidEntryRequestedEvent
    {
        public string LocationSlug { get; set; }
        public string RaidName { get; set; }
        public string Difficulty { get; set; }
    }

    /// <summary>The player left a raid zone without entering.</summary>
    public class RaidEntryDismissedEvent
    {
        public string LocationSlug { get; set; }
    }
}
