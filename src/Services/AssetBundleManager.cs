/*
 * Resolves bundles by name from a content catalog, loads each one together with its dependency
 * chain from the server, and tracks loaded bundles with reference counts. SetCatalog must run
 * first; it builds the name index that LoadBundleAsync and ReleaseBundle consult. LoadBundleAsync
 * orders dependencies before the bundle, sums their sizes for overall progress, then downloads
 * each missing bundle in turn, letting overlapping calls wait on a shared task. ReleaseBundle
 * lowers a count and, at zero, unloads the bundle and releases each direct dependency in turn.
 * Only the Windows entry of each catalog record is used.
 */
using Configs;
using Maps;
using Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Logging;
using UnityEngine;
using UnityEngine.Networking;
using Interfaces;
using Logger = Common.Logging.Logger;

namespace Services
{
    public class AssetBundleManager : IAssetBundleManager
    {
        private const string TAG = nameof(AssetBundleManager);

        private ContentCatalog catalog;
        private readonly Dictionary<string, ContentBundleEntry> bundleIndex = new Dictionary<string, ContentBundleEntry>();
        private readonly Dictionary<string, AssetBundle> loadedBundles = new Dictionary<string, AssetBundle>();
        /// <summary>
        /// Kept in step with loadedBundles: a name is added to both after its download and removed
        /// from both when its count reaches zero.
        /// </summary>
        private readonly Dictionary<string, int> refCounts = new Dictionary<string, int>();
        /// <summary>
        /// Downloads under way, so an overlapping load waits for the same bundle instead of
        /// downloading it again.
        /// </summary>
        private readonly Dictionary<string, Task<AssetBundle>> downloads = new Dictionary<string, Task<AssetBundle>>();

        /// <summary>
        /// Replaces only the index; bundles loaded earlier stay loaded and counted. Entries with
        /// null or empty names are skipped, and a repeated name keeps the last entry.
        /// </summary>
        public void SetCatalog(ContentCatalog newCatalog)
        {
            catalog = newCatalog;
            bundleIndex.Clear();
            if (catalog?.bundles == null)
            {
                return;
            }
            foreach (var b in catalog.bundles)
            {
                if (!string.IsNullOrEmpty(b?.name))
                {
                    bundleIndex[b.name] = b;
                }
            }

            Logger.Debug($"Catalog set, {bundleIndex.Count} bundles indexed", TAG);
        }

        public bool IsBundleLoaded(string bundleName)
        {
            return loadedBundles.ContainsKey(bundleName);
        }

        public AssetBundle GetLoadedBundle(string bundleName)
        {
            return loadedBundles.TryGetValue(bundleName, out var b) ? b : null;
        }

        public async Task<AssetBundle> LoadBundleAsync(string bundleName, Action<float> onProgress = null)
        {
            if (string.IsNullOrEmpty(bundleName))
            {
                Logger.Warning("LoadBundleAsync called with empty bundleName", TAG);
                return null;
            }
            if (catalog == null)
            {
                Logger.Error("Catalog not set, cannot resolve bundles", TAG);
                return null;
            }

            var loadPlan = new List<string>();
            var visited = new HashSet<string>();
            // Holds only names found in the index, dependencies first; a requested name missing
            // from the catalog yields an empty plan and the method ends by returning null.
            BuildLoadPlan(bundleName, loadPlan, visited);

            long totalBytes = 0;
            var sizes = new Dictionary<string, long>();
            // First pass checks platform info before anything loads; bundles already loaded add no
            // bytes. Example: plan [core (loaded), map 8 MB] gives totalBytes 8 MB.
            foreach (var name in loadPlan)
            {
                if (loadedBundles.ContainsKey(name))
                {
                    continue;
                }
                var entry = bundleIndex[name];
                var info = GetPlatformInfo(entry);
                if (info == null)
                {
                    // Checked before anything is loaded, so a failed plan holds no references.
                    Logger.Error($"Bundle '{name}' has no platform-specific info for current platform", TAG);
                    return null;
                }
                long size = info.size;
                sizes[name] = size;
                totalBytes += size;
            }

            long downloadedBytes = 0;

            foreach (var name in loadPlan)
            {
                // Waits on a download another call started instead of starting a second one for
                // the same bundle.
                if (downloads.TryGetValue(name, out var download))
                {
                    await download;
                }
                if (loadedBundles.ContainsKey(name))
                {
                    // The requested bundle gets one reference per load; another already loaded
                    // bundle gets one for each bundle of the plan that depends on it directly and
                    // is loaded now, as ReleaseBundle gives one back when that bundle unloads.
                    refCounts[name] += name == bundleName ? 1 : loadPlan.Count(p => !loadedBundles.ContainsKey(p) && (bundleIndex[p].depends_on?.Contains(name) ?? false));
                    Logger.Debug($"Bundle '{name}' already loaded, refcount → {refCounts[name]}", TAG);
                    continue;
                }

                var entry = bundleIndex[name];
                var platformInfo = GetPlatformInfo(entry);
                if (platformInfo == null)
                {
                    Logger.Error($"Bundle '{name}' has no platform-specific info for current platform", TAG);
                    return null;
                }

                // A bundle that was loaded during planning but unloaded before this point has no
                // size entry and adds nothing to the progress.
                long bundleSize = sizes.GetValueOrDefault(name, 0);
                var task = DownloadBundleAsync(name, platformInfo, progressInBundle =>
                {
                    if (totalBytes > 0)
                    {
                        // Example: total 10 MB with an 8 MB bundle done; halfway through a 2 MB
                        // bundle, progress is (8 + 0.5 × 2) / 10 = 0.9.
                        float totalProgress = (downloadedBytes + progressInBundle * bundleSize) / totalBytes;
                        onProgress?.Invoke(Mathf.Clamp01(totalProgress));
                    }
                });
                // Registered before awaiting so an overlapping call finds it.
                downloads[name] = task;
                var bundle = await task;
                downloads.Remove(name);

                // Bundles loaded earlier in this plan stay loaded with their counts; the task is
                // already removed, so a later call tries again.
                if (bundle == null)
                {
                    Logger.Error($"Failed to download bundle '{name}'", TAG);
                    return null;
                }

                loadedBundles[name] = bundle;
                // A new bundle starts at 1, whether requested or a dependency; for a dependency
                // that reference is given back when its dependent unloads.
                refCounts[name] = 1;
                downloadedBytes += bundleSize;

                Logger.Info($"Bundle '{name}' loaded (refcount=1)", TAG);
                MapDebugLogger.LogBundleContents(bundle);
            }

            onProgress?.Invoke(1f);
            return loadedBundles.GetValueOrDefault(bundleName);
        }

        /// <summary>
        /// Each call returns one reference; at zero the bundle unloads and each direct dependency
        /// gets one release, recursively. Dependencies are always unloaded with false. Example: map
        /// depends on core with count 1; releasing map to zero unloads both.
        /// </summary>
        public void ReleaseBundle(string bundleName, bool unloadAllLoadedObjects = false)
        {
            // Names never loaded, or already unloaded, only log a warning.
            if (!refCounts.ContainsKey(bundleName))
            {
                Logger.Warning($"ReleaseBundle('{bundleName}') called but bundle not tracked", TAG);
                return;
            }

            refCounts[bundleName]--;
            Logger.Debug($"Bundle '{bundleName}' refcount → {refCounts[bundleName]}", TAG);

            if (refCounts[bundleName] > 0)
            {
                return;
            }

            if (loadedBundles.TryGetValue(bundleName, out var bundle) && bundle != null)
            {
                bundle.Unload(unloadAllLoadedObjects);
                Logger.Info($"Bundle '{bundleName}' unloaded (unloadAllLoadedObjects={unloadAllLoadedObjects})", TAG);
            }
            loadedBundles.Remove(bundleName);
            refCounts.Remove(bundleName);

            // Dependencies come from the current index, so a catalog set after loading decides
            // which bundles get released.
            if (bundleIndex.TryGetValue(bundleName, out var entry) && entry.depends_on != null)
            {
                foreach (var dep in entry.depends_on)
                {
                    ReleaseBundle(dep, false);
                }
            }
        }

        /// <summary>
        /// Depth-first, adding a name after its dependencies. A name is marked visited before its
        /// dependencies are walked, so cycles and shared dependencies add it once: map → [ui,
        /// core], ui → [core] gives [core, ui, map].
        /// </summary>
        private void BuildLoadPlan(string bundleName, List<string> plan, HashSet<string> visited)
        {
            if (visited.Contains(bundleName))
            {
                return;
            }

            if (!bundleIndex.TryGetValue(bundleName, out var entry))
            {
                Logger.Warning($"Bundle '{bundleName}' not found in catalog", TAG);
                return;
            }

            visited.Add(bundleName);

            if (entry.depends_on != null)
            {
                foreach (var dep in entry.depends_on)
                {
                    BuildLoadPlan(dep, plan, visited);
                }
            }

            plan.Add(bundleName);
        }

        private ContentBundleInfo GetPlatformInfo(ContentBundleEntry entry)
        {
            // Null when the entry has no platforms record or no Windows entry.
            return entry?.platforms?.windows;
        }

        /// <summary>
        /// Any exception on the way is logged and becomes a null result, as a failed request does.
        /// </summary>
        private async Task<AssetBundle> DownloadBundleAsync(string bundleName, ContentBundleInfo platformInfo, Action<float> onProgress)
        {
            try
            {
                string url = BuildBundleUrl(platformInfo.url);
                // Passing the hash lets Unity's bundle cache reuse a copy downloaded earlier with
                // the same hash.
                var hash = Hash128.Parse(platformInfo.hash ?? "");

                var request = UnityWebRequestAssetBundle.GetAssetBundle(url, hash);
                var operation = request.SendWebRequest();

                onProgress?.Invoke(0f);
                while (!operation.isDone)
                {
                    // Reports operation.progress, from 0 to 1, once per frame while the request
                    // runs.
                    onProgress?.Invoke(operation.progress);
                    await Task.Yield();
                }
                onProgress?.Invoke(1f);

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Logger.Error($"Bundle '{bundleName}' download failed: {request.error}, URL: {url}", TAG);
                    request.Dispose();
                    return null;
                }

                var bundle = DownloadHandlerAssetBundle.GetContent(request);
                request.Dispose();
                return bundle;
            }
            catch (Exception e)
            {
                Logger.Error($"Exception loading bundle '{bundleName}': {e.Message}", TAG);
                return null;
            }
        }

        private string BuildBundleUrl(string relativeUrl)
        {
            if (string.IsNullOrEmpty(relativeUrl))
            {
                return null;
            }
            if (relativeUrl.StartsWith("http"))
            {
                return relativeUrl;
            }
            return $"https://{MetaserverConfig.Host}{relativeUrl}";
        }
    }
}
