using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SuperTiled2Unity;
using UnityEngine;

namespace Maps
{
    /// <summary>
    /// Universal helper for working with objects placed on a Tiled map (objects-layer items).
    /// Exposes name lookups and typed accessors for SuperTiled2Unity custom properties.
    /// </summary>
    public static class MapObjectFinder
    {
        /// <summary>
        /// Returns a Transform by exact name (case-insensitive).
        /// </summary>
        public static Transform FindByName(GameObject mapRoot, string name)
        {
            // Searches inactive objects as well, including the map root itself, and returns the
            // first match in hierarchy order when names repeat.
            if (mapRoot == null || string.IsNullOrEmpty(name)) return null;
            return mapRoot
                .GetComponentsInChildren<Transform>(true)
                .FirstOrDefault(t => string.Equals(t.name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns all Transforms whose name starts with the given prefix (case-insensitive).
        /// Used for numbered markers such as spawn_player_N.
        /// </summary>
        public static IEnumerable<Transform> FindAllByPrefix(GameObject mapRoot, string prefix)
        {
            // Null map or empty prefix yields nothing; because this is an iterator, the check runs
            // only when the result is enumerated.
            if (mapRoot == null || string.IsNullOrEmpty(prefix)) yield break;
            foreach (var t in mapRoot.GetComponentsInChildren<Transform>(true))
            {
                // Matching is by prefix only, so "spawn_player_" also matches names such as
                // "spawn_player_extra", not just numbered markers.
                if (t.name != null && t.name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    yield return t;
            }
        }

        /// <summary>
        /// Returns a random Transform from all "spawn_player_N" markers on the map.
        /// Falls back to the legacy "spawn_player" name, then null.
        /// </summary>
        public static Transform FindRandomSpawnPoint(GameObject mapRoot)
        {
            if (mapRoot == null) return null;
            // ToList is needed so the count is known before picking; Random.Range with int
            // arguments excludes the upper bound, so every index 0..Count-1 can be chosen.
            var candidates = FindAllByPrefix(mapRoot, "spawn_player_").ToList();
            if (candidates.Count > 0)
                return candidates[UnityEngine.Random.Range(0, candidates.Count)];
            return FindByName(mapRoot, "spawn_player"); // legacy name
        }

        // -------- Custom properties -------------------------------------------------------

        public static string GetStringProperty(GameObject obj, string propertyName, string defaultValue = null)
        {
            // The raw stored string is returned without parsing; a missing property, missing
            // component or null object gives defaultValue.
            return TryGetProperty(obj, propertyName, out var p) ? p.m_Value : defaultValue;
        }

        public static int GetIntProperty(GameObject obj, string propertyName, int defaultValue = 0)
        {
            // Parsing uses the invariant culture so values written in the map editor read the same
            // on any device locale; text that does not parse falls back to defaultValue rather
            // than throwing.
            if (TryGetProperty(obj, propertyName, out var p) &&
                int.TryParse(p.m_Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v))
                return v;
            return defaultValue;
        }

        public static float GetFloatProperty(GameObject obj, string propertyName, float defaultValue = 0f)
        {
            if (TryGetProperty(obj, propertyName, out var p) &&
                float.TryParse(p.m_Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
                return v;
            return defaultValue;
        }

        public static bool GetBoolProperty(GameObject obj, string propertyName, bool defaultValue = false)
        {
            // Accepts only "true" or "false" in any letter case; "1" or "yes" give defaultValue.
            if (TryGetProperty(obj, propertyName, out var p) && bool.TryParse(p.m_Value, out var v))
                return v;
            return defaultValue;
        }

        public static bool HasProperty(GameObject obj, string propertyName)
        {
            return TryGetProperty(obj, propertyName, out _);
        }

        /// <summary>
        /// Reads through the SuperCustomProperties component on the object itself, not on its
        /// parents or children.
        /// </summary>
        private static bool TryGetProperty(GameObject obj, string propertyName, out CustomProperty property)
        {
            property = null;
            if (obj == null) return false;
            var comp = obj.GetComponent<SuperCustomProperties>();
            if (comp == null) return false;
            return comp.TryGetCustomProperty(propertyName, out property);
        }
    }
}
