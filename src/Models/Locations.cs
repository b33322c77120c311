namespace Models
{
    /// <summary>
    /// One location of GET /locations.
    /// </summary>
    public class GameLocationInfo
    {
        public string slug;
        public string type;
        public string name;
        public string description;
        public bool is_available;
        public int min_level;
        public int max_players;
    }

    /// <summary>
    /// Location types: "shelter" and "raid_offline" are entered without a server, "raid" goes
    /// through matchmaking.
    /// </summary>
    public static class GameLocationType
    {
        public const string Shelter = "shelter";
        public const string RaidOffline = "raid_offline";
        public const string Raid = "raid";

        public static bool IsOffline(string type) => type == Shelter || type == RaidOffline;

        public static bool RequiresMatchmaking(string type) => type == Raid;
    }

    /// <summary>GET /locations: {"data": [...]}.</summary>
    public class LocationListResponse
    {
        public GameLocationInfo[] data;
    }

    /// <summary>One loadout of GET /loadouts; id is sent back as loadout_id.</summary>
    public class LoadoutInfo
    {
        public int id;
        public string name;
    }

    /// <summary>GET /loadouts: {"data": [...]}.</summary>
    public class LoadoutListResponse
    {
        public LoadoutInfo[] data;
    }
}
