using System.Collections.Generic;
using UnityEngine;

namespace Shelter
{
    /// <summary>
    /// Scene list of the things that can be built in the shelter, looked up by catalog id.
    /// </summary>
    public class ShelterCatalog : MonoBehaviour
    {
        [SerializeField] private List<ShelterCatalogItem> items = new List<ShelterCatalogItem>();

        /// <summary>
        /// Null for an unknown id.
        /// </summary>
        public ShelterCatalogItem GetItem(string catalogId)
        {
            return items.Find(i => i.catalogId == catalogId);
        }

        public List<ShelterCatalogItem> GetAllItems()
        {
            return items;
        }
    }
}
