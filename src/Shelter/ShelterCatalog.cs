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
        /// Null for an unknown or empty id.
        /// </summary>
        public ShelterCatalogItem GetItem(string catalogId)
        {
            return string.IsNullOrEmpty(catalogId) ? null : items.Find(i => i != null && i.catalogId == catalogId);
        }

        public List<ShelterCatalogItem> GetAllItems()
        {
            return items;
        }
    }
}
