using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Interfaces
{
    /// <summary>
    /// Fetches the content catalog and loads map prefabs from its asset bundles.
    /// </summary>
    public interface IMapLoaderService
    {
        bool IsCatalogLoaded { get; }
        string CatalogVersion { get; }

        /// <summary>Fetches the catalog; true when its hash differs from the stored one.</summary>
        Task<bool> CheckForUpdatesAsync();

        /// <summary>The instantiated map root named "Map_{slug}", or null.</summary>
        Task<GameObject> LoadMapAsync(string locationSlug, Action<float> onProgress = null);

        bool IsMapAvailable(string locationSlug);
    }
}
