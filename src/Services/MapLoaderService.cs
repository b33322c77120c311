using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Logging;
using Interfaces;
using Models;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Logger = Common.Logging.Logger;

namespace Services
{
    /// <summary>
    /// Монолитная загрузка карт из контент-бандлов.
    ///
    /// Карты описаны в content catalog (/content/catalog). Если для карты в каталоге
    /// нет записи bundles[], загрузчик НЕ падает, а откатывается к legacy-пути:
    /// прямому скачиванию бандла по platforms.windows.url.
    /// </summary>
    public class MapLoaderService : IMapLoaderService
    {
        private const string TAG = "MapLoaderService";
        private const string CatalogHashPrefKey = "content_catalog_hash";

        private readonly IMetaserverService metaserverService;
        private readonly IAssetBundleManager bundleManager; // общие ref-counted bundles (может быть null)
        private ContentCatalog catalog;

        public bool IsCatalogLoaded => catalog != null;
        public string CatalogVersion => catalog?.version;

        private readonly Dictionary<string, GameObject> loadedMaps = new Dictionary<string, GameObject>();
        private readonly Dictionary<string, string> mapToBundleName = new Dictionary<string, string>(); // slug → bundle name (для release)
        private Material fallbackMaterial; // общий для всех карт, создаётся один раз

        public MapLoaderService(IMetaserverService metaserverService,
            IAssetBundleManager bundleManager)
        {
            this.metaserverService = metaserverService;
            this.bundleManager = bundleManager;
        }

        // ==================== CATALOG ====================

        /// <summary>
        /// Fetch content catalog из metaserver, сравнивает hash с сохраненным локально.
        /// Возвращает true если каталог новый/обновленный.
        /// </summary>
        public async Task<bool> CheckForUpdatesAsync()
        {
            try
            {
                var response = await metaserverService.GetAsync("/content/catalog");
                if (!response.Success)
                {
                    Logger.Warning($"Failed to fetch content catalog: {response.Error}", TAG);
                    return false;
                }

                var newCatalog = JsonConvert.DeserializeObject<ContentCatalog>(response.RawJson);
                if (newCatalog == null)
                {
                    Logger.Warning("Failed to parse content catalog", TAG);
                    return false;
                }

                // Reading the stored hash before overwriting it is required; swapping the two
                // PlayerPrefs calls would make hasUpdates always false.
                var savedHash = PlayerPrefs.GetString(CatalogHashPrefKey, "");
                bool hasUpdates = savedHash != newCatalog.catalog_hash;

                catalog = newCatalog;
                // The bundle manager is optional and gets the same catalog object, so both resolve
                // bundle names against one version.
                bundleManager?.SetCatalog(newCatalog);
                PlayerPrefs.SetString(CatalogHashPrefKey, newCatalog.catalog_hash);
                PlayerPrefs.Save();

                Logger.Info($"Content catalog loaded: v{newCatalog.version}, " +
                            $"{newCatalog.maps?.Length ?? 0} maps, " +
                            $"{newCatalog.bundles?.Length ?? 0} bundles, hasUpdates={hasUpdates}", TAG);

                return hasUpdates;
            }
            catch (Exception ex)
            {
                Logger.Error($"Error checking for content updates: {ex.Message}", TAG);
                return false;
            }
        }

        // ==================== MAP LOADING ====================

        /// <summary>
        /// Монолитная загрузка: один bundle с полной картой.
        /// Если в каталоге есть запись bundles[] → качается через общий
        /// AssetBundleManager (ref-counted).
        /// Без bundles[]-записи (старый контент) → legacy-путь прямого скачивания.
        /// </summary>
        public async Task<GameObject> LoadMapAsync(string locationSlug, Action<float> onProgress = null)
        {
            if (catalog == null)
            {
                Logger.Warning("Cannot load map: catalog not loaded", TAG);
                return null;
            }

            // A destroyed instance compares equal to null in Unity, so the map is loaded and
            // instantiated again instead of returning a dead object.
            if (loadedMaps.TryGetValue(locationSlug, out var alreadyLoaded) && alreadyLoaded != null)
            {
                Logger.Debug($"Map '{locationSlug}' already loaded, returning cached instance", TAG);
                return alreadyLoaded;
            }

            var mapInfo = GetMapInfo(locationSlug);
            if (mapInfo == null)
            {
                Logger.Warning($"Map '{locationSlug}' not found in catalog", TAG);
                return null;
            }

            var bundleEntry = FindBundleEntry(mapInfo);
            AssetBundle bundle;
            // The shared, ref-counted path is used only when the catalog has a bundles[] entry and
            // a manager was injected; otherwise the direct download runs.
            if (bundleEntry != null && bundleManager != null)
            {
                bundle = await bundleManager.LoadBundleAsync(bundleEntry.name, onProgress);
                if (bundle == null)
                {
                    Logger.Error($"AssetBundleManager failed to load '{bundleEntry.name}' for map '{locationSlug}'", TAG);
                    return null;
                }
                // The name is recorded only for manager-loaded bundles, so UnloadMap releases a
                // reference only for those; a legacy bundle is unloaded once its prefab is taken.
                // A map loaded again after its instance was destroyed elsewhere gives back the
                // reference of the earlier load.
                if (mapToBundleName.TryGetValue(locationSlug, out var earlier))
                    bundleManager.ReleaseBundle(earlier);
                mapToBundleName[locationSlug] = bundleEntry.name;
            }
            else
            {
                // Legacy: старый каталог без bundles[] — прежний прямой путь (bundle качается напрямую).
                Logger.Warning($"Catalog has no bundles[] entry for '{locationSlug}', falling back to legacy direct load", TAG);
                bundle = await LegacyDownloadBundleAsync(mapInfo, onProgress);
                if (bundle == null) return null;
            }

            var prefab = await LoadEntryPrefabAsync(bundle, mapInfo);
            // The legacy bundle has no owner to release it; its loaded assets stay, and the same
            // map can load it again.
            if (bundleEntry == null || bundleManager == null)
                bundle.Unload(false);
            if (prefab == null)
            {
                Logger.Error($"No GameObject found in bundle for '{locationSlug}'", TAG);
                UnloadMap(locationSlug);
                return null;
            }

            // Yields once so that instantiating a large prefab starts on a later frame than the
            // asset load.
            await Task.Yield();

            var instance = UnityEngine.Object.Instantiate(prefab);
            instance.name = $"Map_{locationSlug}";
            loadedMaps[locationSlug] = instance;

            // ДИАГНОСТИКА: проверяем что загрузилось из bundle
            Maps.MapDebugLogger.LogInstantiatedMap(instance);

            // Runs after instantiation so the replacement touches the instance's renderers, not
            // the prefab in the bundle.
            FixTilemapMaterials(instance);

            Logger.Info($"Map '{locationSlug}' loaded and instantiated successfully", TAG);
            return instance;
        }

        public bool IsMapAvailable(string locationSlug)
        {
            if (catalog == null) return false;
            return GetMapInfo(locationSlug) != null;
        }

        public void UnloadMap(string locationSlug)
        {
            // Safe to call for an unknown slug or twice in a row: each dictionary entry is removed
            // once and a missing one is skipped.
            if (loadedMaps.TryGetValue(locationSlug, out var map))
            {
                if (map != null)
                    UnityEngine.Object.Destroy(map);
                loadedMaps.Remove(locationSlug);
            }

            if (mapToBundleName.TryGetValue(locationSlug, out var bundleName))
            {
                // The true argument is passed through to ReleaseBundle on every unload of a
                // manager-loaded map.
                bundleManager?.ReleaseBundle(bundleName, true);  // ref-counted release
                mapToBundleName.Remove(locationSlug);
            }
            Logger.Debug($"Map '{locationSlug}' unloaded", TAG);
        }

        /// <summary>
        /// location_slug matches are preferred over slug matches, so a map whose slug equals
        /// another map's location_slug is found second.
        /// </summary>
        public ContentMapInfo GetMapInfo(string locationSlug)
        {
            if (catalog?.maps == null) return null;
            return catalog.maps.FirstOrDefault(m => m.location_slug == locationSlug)
                ?? catalog.maps.FirstOrDefault(m => m.slug == locationSlug);
        }

        // ==================== PRIVATE ====================

        private ContentBundleEntry FindBundleEntry(ContentMapInfo mapInfo)
        {
            // A map without bundle_name, or a catalog without bundles, returns null and sends the
            // load down the legacy path.
            if (catalog?.bundles == null || string.IsNullOrEmpty(mapInfo.bundle_name)) return null;
            return catalog.bundles.FirstOrDefault(b => b.name == mapInfo.bundle_name);
        }

        /// <summary>
        /// Prefab карты: entry_asset из каталога — иначе fallback к перебору
        /// ассетов бандла (первый GameObject).
        /// </summary>
        private async Task<GameObject> LoadEntryPrefabAsync(AssetBundle bundle, ContentMapInfo mapInfo)
        {
            GameObject prefab = null;

            // A named entry_asset that is missing is not an error; loading falls through to
            // scanning every asset.
            if (!string.IsNullOrEmpty(mapInfo.entry_asset))
            {
                var direct = bundle.LoadAssetAsync<GameObject>(mapInfo.entry_asset);
                while (!direct.isDone) await Task.Yield();
                prefab = direct.asset as GameObject;
                if (prefab == null)
                    Logger.Warning($"entry_asset '{mapInfo.entry_asset}' not found in bundle — fallback к перебору", TAG);
            }

            // The scan returns the first asset that loads as a GameObject in GetAllAssetNames
            // order, so bundles with several prefabs can yield a different map.
            if (prefab == null)
            {
                var assetNames = bundle.GetAllAssetNames();
                foreach (var assetName in assetNames)
                {
                    var assetRequest = bundle.LoadAssetAsync<GameObject>(assetName);
                    while (!assetRequest.isDone) await Task.Yield();
                    prefab = assetRequest.asset as GameObject;
                    if (prefab != null) break;
                }
            }

            return prefab;
        }

        /// <summary>
        /// Legacy-путь (без bundles[] в каталоге): бандл качается напрямую по platforms.{platform}.url.
        /// </summary>
        private async Task<AssetBundle> LegacyDownloadBundleAsync(ContentMapInfo mapInfo, Action<float> onProgress)
        {
            var bundleInfo = GetPlatformBundle(mapInfo);
            if (bundleInfo == null)
            {
                Logger.Warning("No bundle for current platform in legacy mode", TAG);
                return null;
            }

            try
            {
                var url = BuildBundleUrl(bundleInfo.url);
                // A missing hash parses from "", and the expected hash is passed to the request
                // together with the 0 argument.
                var expectedHash = Hash128.Parse(bundleInfo.hash ?? "");
                var request = UnityWebRequestAssetBundle.GetAssetBundle(url, expectedHash, 0);

                var operation = request.SendWebRequest();
                onProgress?.Invoke(0f);
                while (!operation.isDone)
                {
                    // Download progress is scaled to 0..0.95 so that only the completed request
                    // reports 1; for example, progress 0.5 reports 0.475.
                    onProgress?.Invoke(operation.progress * 0.95f);
                    await Task.Yield();
                }
                onProgress?.Invoke(1f);

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Logger.Error($"Legacy download failed: {request.error}, URL: {url}", TAG);
                    // The request is disposed on both the success and failure paths; the bundle is
                    // taken out before disposal.
                    request.Dispose();
                    return null;
                }

                var bundle = DownloadHandlerAssetBundle.GetContent(request);
                request.Dispose();
                return bundle;
            }
            catch (Exception ex)
            {
                Logger.Error($"Legacy download exception: {ex.Message}", TAG);
                return null;
            }
        }

        private ContentBundleInfo GetPlatformBundle(ContentMapInfo mapInfo)
        {
            // Legacy mode always uses the windows entry, whatever the running platform is.
            if (mapInfo.platforms == null) return null;
            return mapInfo.platforms.windows;
        }

        private string BuildBundleUrl(string relativeUrl)
        {
            if (string.IsNullOrEmpty(relativeUrl)) return null;
            if (relativeUrl.StartsWith("http")) return relativeUrl;
            return $"https://{Configs.MetaserverConfig.Host}{relativeUrl}";
        }

        /// <summary>
        /// AssetBundle может потерять ссылку на шейдер URP-пакета. Все сломанные
        /// материалы тайлмапов (шейдер с "Error"/"Hidden" в имени или без шейдера)
        /// заменяются на материал с Sprite-Lit-Default (или Sprite-Unlit-Default);
        /// рабочие материалы идут как есть.
        /// </summary>
        private void FixTilemapMaterials(GameObject mapRoot)
        {
            var renderers = mapRoot.GetComponentsInChildren<UnityEngine.Tilemaps.TilemapRenderer>(true);
            if (renderers.Length == 0)
            {
                return;
            }

            var fallbackShader = Shader.Find("Universal Render Pipeline/2D/Sprite-Lit-Default")
                                 ?? Shader.Find("Universal Render Pipeline/2D/Sprite-Unlit-Default");
            if (fallbackShader == null)
            {
                return;
            }

            // One material, made for the first map that needs it, is shared by every broken
            // renderer of every map.
            fallbackMaterial ??= new Material(fallbackShader);
            foreach (var renderer in renderers)
            {
                var shaderName = renderer.sharedMaterial?.shader?.name ?? "";
                // An empty shader name covers both a missing material and a missing shader, since
                // the null chain falls back to "".
                if (shaderName.Contains("Error") || shaderName.Contains("Hidden") || shaderName == "")
                    renderer.material = fallbackMaterial;
            }
        }
    }
}
