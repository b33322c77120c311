using System.Collections.Generic;

namespace Configs
{
    /// <summary>
    /// The "maps_config" RPC data: static map descriptions (the maps themselves come from bundles).
    /// </summary>
    public class MapsConfig
    {
        public List<MapConfigEntry> Maps = new List<MapConfigEntry>();
    }

    public class MapConfigEntry
    {
        public string Slug;
    }
}
