using System;
using UnityEngine;

namespace Shelter
{
    /// <summary>
    /// One thing that can be built in the shelter. objectType is "building", "crop" or
    /// "decoration" (compared case-sensitively by the placement panel).
    /// </summary>
    [Serializable]
    public class ShelterCatalogItem
    {
        public string catalogId;
        public string name;
        public string objectType;
        public int cost;
        public Sprite icon;
        public GameObject prefab;
    }
}
