/*
 * Keeps a UI theme, made of colour strings and background images, in sync with the metaserver and
 * on local disk. On construction it loads the last cached theme JSON and background JPG files, so
 * a theme can be usable before any network call. LoadThemeAsync fetches the theme; when its
 * version differs from the one stored in PlayerPrefs, it downloads every background URL,
 * re-encodes each image to a JPG file, and saves the JSON and then the version. In both cases it
 * rebuilds the texture dictionary from the files. GetColor, GetColorCSS and GetBackground only
 * read CurrentTheme and that dictionary, matching keys to field names of ThemeColors and
 * ThemeBackgrounds by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Configs;
using Interfaces;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Logger = Common.Logging.Logger;

namespace Services
{
    /// <summary>
    /// Загрузка UI-темы с метасервера. Кэширует JPG-фоны в persistentDataPath.
    /// Цвета — hex-строки, парсятся в Color при каждом вызове GetColor().
    /// Фоны хранятся как Texture2D и возвращаются из кэша в GetBackground().
    /// </summary>
    public class ThemeService : IThemeService
    {
        private const string Tag = "ThemeService";
        /// <summary>
        /// Stores the version of the theme whose files are on disk. Comparing it with the server's
        /// version decides whether backgrounds are downloaded again.
        /// </summary>
        private const string VersionPrefsKey = "ui_theme.version";
        private const string ThemeCacheFileName = "ui_theme.json";
        private const string BackgroundsFolder = "theme_backgrounds";

        public bool IsLoaded { get; private set; }
        public ThemeData CurrentTheme { get; private set; }

        /// <summary>
        /// Recomputed on each access from Unity's persistent data path.
        /// </summary>
        private string CacheDir => Path.Combine(Application.persistentDataPath, BackgroundsFolder);
        /// <summary>
        /// Keyed by ThemeBackgrounds field name, the same name used for each cached file, and
        /// filled only from disk.
        /// </summary>
        private readonly Dictionary<string, Texture2D> _backgroundCache = new Dictionary<string, Texture2D>();

        /// <summary>
        /// The directory is created before the cached theme is read, and both steps use synchronous
        /// file I/O inside the constructor.
        /// </summary>
        public ThemeService()
        {
            EnsureCacheDirectory();
            TryLoadCachedTheme();
        }

        public async Task<bool> LoadThemeAsync()
        {
            try
            {
                string themeJson = await FetchThemeJsonAsync();
                // A network failure returns IsLoaded, which is true when the constructor found a
                // cached theme, so the result does not distinguish a stale theme from a fresh one.
                if (string.IsNullOrEmpty(themeJson))
                {
                    Logger.Warning("Не удалось загрузить тему с сервера, используем кэш", Tag);
                    return IsLoaded;
                }

                ThemeData serverTheme = JsonConvert.DeserializeObject<ThemeData>(themeJson);
                if (serverTheme == null)
                {
                    Logger.Error("Не удалось десериализовать тему", Tag);
                    return IsLoaded;
                }

                // Defaults to 0 when no version was ever saved, so a first run downloads unless
                // the server also reports 0.
                int localVersion = PlayerPrefs.GetInt(VersionPrefsKey, 0);

                // Any difference triggers the download, not only a higher version; for example,
                // server 3 against cached 5 downloads again.
                if (serverTheme.version != localVersion)
                {
                    Logger.Info($"Новая версия темы: {serverTheme.version} (кэш: {localVersion})", Tag);

                    CurrentTheme = serverTheme;
                    // Images download one after another and a failed image is only logged. The
                    // version below is still saved, so that image is not fetched again until the
                    // version changes.
                    await DownloadAllBackgroundsAsync(serverTheme.backgrounds);

                    // The JSON and then the version are written after the images. If the app stops
                    // earlier, the old version remains and the next run downloads again.
                    SaveThemeToCache(themeJson);
                    PlayerPrefs.SetInt(VersionPrefsKey, serverTheme.version);
                    PlayerPrefs.Save();

                    Logger.Info($"Тема '{serverTheme.name}' v{serverTheme.version} загружена и кэширована", Tag);
                }
                else
                {
                    Logger.Debug($"Тема актуальна (v{localVersion}), загружаем фоны из кэша", Tag);
                    // The server copy becomes current without rewriting the cached JSON file.
                    CurrentTheme = serverTheme;
                }

                // Both branches rebuild textures from the files, and a key with no readable file
                // keeps any entry it already had.
                LoadAllBackgroundsFromCache();
                IsLoaded = true;
                return true;
            }
            catch (Exception e)
            {
                Logger.Error($"Ошибка загрузки темы: {e.Message}", Tag);
                // Any other exception also returns the previous IsLoaded value.
                return IsLoaded;
            }
        }

        /// <summary>
        /// Возвращает Texture2D с загруженным фоном.
        /// В Shelter UI использовать RawImage вместо Image для загрузки текстур напрямую.
        /// </summary>
        public Texture2D GetBackground(string key)
        {
            // Null for an unknown key or for one whose image never loaded from disk.
            return _backgroundCache.TryGetValue(key, out Texture2D tex) ? tex : null;
        }

        /// <summary>
        /// Возвращает цвет по ключу из текущей темы. Magenta — заметный маркер ошибки.
        /// </summary>
        public Color GetColor(string key)
        {
            // Magenta is returned for a missing theme or colour set, an unknown or empty key, or a
            // string that does not parse.
            if (CurrentTheme?.colors == null) return Color.magenta;

            string hex = GetColorHex(key);
            if (string.IsNullOrEmpty(hex)) return Color.magenta;

            // TryParseHtmlString reads forms such as #FF8000 or #FF8000FF; a failed parse falls
            // back to magenta.
            return ColorUtility.TryParseHtmlString(hex, out Color color)
                ? color
                : Color.magenta;
        }

        /// <summary>
        /// Возвращает rgb() строку по ключу цвета для передачи в React через bridge.
        /// </summary>
        public string GetColorCSS(string key)
        {
            Color c = GetColor(key);
            // Channels are scaled from 0–1 to 0–255 and rounded, and alpha is dropped. For
            // example, #FF8000 gives 1, 0.502 and 0, which becomes rgb(255, 128, 0).
            int r = Mathf.RoundToInt(c.r * 255f);
            int g = Mathf.RoundToInt(c.g * 255f);
            int b = Mathf.RoundToInt(c.b * 255f);
            return $"rgb({r}, {g}, {b})";
        }

        // ============================================================
        // HELPERS
        // ============================================================

        private string GetColorHex(string key)
        {
            if (CurrentTheme?.colors == null) return null;

            // The key must equal a public instance field name of ThemeColors exactly. Properties
            // are not found, and a field that is not a string yields null.
            FieldInfo field = typeof(ThemeColors)
                .GetField(key, BindingFlags.Public | BindingFlags.Instance);

            return field?.GetValue(CurrentTheme.colors) as string;
        }

        private async Task<string> FetchThemeJsonAsync()
        {
            string url = MetaserverConfig.BaseUrl + "/ui-theme";
            try
            {
                using (UnityWebRequest request = UnityWebRequest.Get(url))
                {
                    // Gives up after 10 seconds, which shows up as a failed result below.
                    request.timeout = 10;
                    request.SetRequestHeader("Accept", "application/json");

                    UnityWebRequestAsyncOperation operation = request.SendWebRequest();
                    // Polls the operation, yielding between checks, until Unity reports it done.
                    while (!operation.isDone)
                        await Task.Yield();

                    // Any result other than success returns null, which LoadThemeAsync treats as
                    // no server theme.
                    if (request.result != UnityWebRequest.Result.Success)
                    {
                        Logger.Error($"GET /ui-theme → {request.responseCode}: {request.error}", Tag);
                        return null;
                    }

                    return request.downloadHandler.text;
                }
            }
            catch (Exception e)
            {
                Logger.Error($"GET /ui-theme → Exception: {e.Message}", Tag);
                return null;
            }
        }

        private async Task DownloadAllBackgroundsAsync(ThemeBackgrounds backgrounds)
        {
            if (backgrounds == null) return;

            // Each public instance field is one background: its name is the cache key and its
            // value is the URL.
            FieldInfo[] fields = typeof(ThemeBackgrounds)
                .GetFields(BindingFlags.Public | BindingFlags.Instance);

            foreach (FieldInfo field in fields)
            {
                string url = field.GetValue(backgrounds) as string;
                // Empty URLs are skipped, so an older file for that key stays on disk and is still
                // loaded from cache.
                if (!string.IsNullOrEmpty(url))
                    await DownloadBackgroundAsync(field.Name, url);
            }
        }

        private async Task DownloadBackgroundAsync(string key, string url)
        {
            try
            {
                using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(url))
                {
                    // Each image gets 30 seconds.
                    request.timeout = 30;

                    UnityWebRequestAsyncOperation operation = request.SendWebRequest();
                    while (!operation.isDone)
                        await Task.Yield();

                    if (request.result != UnityWebRequest.Result.Success)
                    {
                        Logger.Error($"Ошибка загрузки фона '{key}': {request.error}", Tag);
                        return;
                    }

                    Texture2D tex = DownloadHandlerTexture.GetContent(request);
                    // Every image is re-encoded as JPG at quality 85 whatever its source format,
                    // so transparency is lost.
                    byte[] bytes = tex.EncodeToJPG(85);
                    // Only the file is kept; the texture is rebuilt from it.
                    UnityEngine.Object.Destroy(tex);

                    // Overwrites the file for this key.
                    await File.WriteAllBytesAsync(GetCachePath(key), bytes);
                    // The size uses integer division; for example, 150000 bytes shows as 146KB.
                    Logger.Debug($"Фон '{key}' сохранён ({bytes.Length / 1024}KB)", Tag);
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Ошибка загрузки фона '{key}': {e.Message}", Tag);
            }
        }

        private void LoadAllBackgroundsFromCache()
        {
            foreach (FieldInfo field in typeof(ThemeBackgrounds).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                string key = field.Name;
                string path = GetCachePath(key);

                if (File.Exists(path))
                {
                    try
                    {
                        byte[] data = File.ReadAllBytes(path);
                        // The 2x2 size is a placeholder; LoadImage resizes the texture to match
                        // the image.
                        var tex = new Texture2D(2, 2, TextureFormat.RGB24, false);
                        // A file that fails to decode adds nothing to the cache.
                        if (tex.LoadImage(data))
                        {
                            tex.name = "theme_" + key;
                            _backgroundCache[key] = tex;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error($"Ошибка загрузки кэша фона '{key}': {e.Message}", Tag);
                    }
                }
            }
        }

        /// <summary>
        /// With no cache file, CurrentTheme stays null and IsLoaded stays false until
        /// LoadThemeAsync succeeds.
        /// </summary>
        private void TryLoadCachedTheme()
        {
            string path = Path.Combine(Application.persistentDataPath, ThemeCacheFileName);
            if (!File.Exists(path)) return;

            try
            {
                string json = File.ReadAllText(path);
                // JSON that deserializes to null leaves IsLoaded false and skips loading the
                // textures.
                CurrentTheme = JsonConvert.DeserializeObject<ThemeData>(json);
                if (CurrentTheme != null)
                {
                    LoadAllBackgroundsFromCache();
                    IsLoaded = true;
                    Logger.Debug($"Тема загружена из кэша: '{CurrentTheme.name}' v{CurrentTheme.version}", Tag);
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Ошибка чтения кэша темы: {e.Message}", Tag);
            }
        }

        /// <summary>
        /// Write errors are logged and swallowed, so LoadThemeAsync still goes on to save the
        /// version.
        /// </summary>
        private void SaveThemeToCache(string json)
        {
            try
            {
                string path = Path.Combine(Application.persistentDataPath, ThemeCacheFileName);
                File.WriteAllText(path, json);
            }
            catch (Exception e)
            {
                Logger.Error($"Ошибка сохранения кэша темы: {e.Message}", Tag);
            }
        }

        private void EnsureCacheDirectory()
        {
            if (!Directory.Exists(CacheDir))
                Directory.CreateDirectory(CacheDir);
        }

        /// <summary>
        /// Every background file is named after its key plus .jpg, inside the theme_backgrounds
        /// folder.
        /// </summary>
        private string GetCachePath(string key) =>
            Path.Combine(CacheDir, key + ".jpg");
    }
}
