using System;
using System.Threading.Tasks;
using Models;
using UnityEngine;

namespace Interfaces
{
    /// <summary>
    /// Loads catalog bundles with their dependencies, reference-counted per bundle.
    /// </summary>
    public interface IAssetBundleManager
    {
        void SetCatalog(ContentCatalog newCatalog);
        Task<AssetBundle> LoadBundleAsync(string bundleName, Action<float> onProgress = null);
        void ReleaseBundle(string bundleName, bool unloadAllLoadedObjects = false);
    }
}
