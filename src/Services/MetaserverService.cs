/*
 * Talks to a JSON REST backend through UnityWebRequest and keeps one bearer token and user id that
 * survive restarts via PlayerPrefs. The auth methods post without a token. When a call succeeds,
 * they copy data.token and data.user.id from the reply into the properties and PlayerPrefs. The
 * generic verb methods send any path with the stored token attached. Every call goes through
 * SendRequestAsync, which catches exceptions and returns them as a failed response with StatusCode
 * 0. The constructor reloads the saved pair, so IsAuthenticated can be true before any request has
 * been sent.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Common.Logging;
using Configs;
using Interfaces;
using Logger = Common.Logging.Logger;

namespace Services
{
    /// <summary>
    /// REST-клиент для MetaServer (Laravel backend).
    /// Хранит Bearer-токен в PlayerPrefs, логирует все запросы через Logger.
    /// </summary>
    public class MetaserverService : IMetaserverService
    {
        private const string Tag = "MetaserverService";
        /// <summary>
        /// PlayerPrefs keys shared by the constructor, ExtractAndStoreToken and ClearToken;
        /// renaming them loses credentials saved under the old names.
        /// </summary>
        private const string TokenPrefsKey = "metaserver.token";
        private const string UserIdPrefsKey = "metaserver.userId";

        /// <summary>
        /// Only checks that a token is present locally, not that the server still accepts it; a
        /// stale saved token counts as authenticated until an authenticated request gets a 401.
        /// </summary>
        public bool IsAuthenticated => !string.IsNullOrEmpty(Token);

        public string Token { get; private set; }
        public string UserId { get; private set; }

        public MetaserverService()
        {
            // With null as the default, a missing key leaves Token null, so IsAuthenticated starts
            // false on a first launch.
            Token = PlayerPrefs.GetString(TokenPrefsKey, null);
            UserId = PlayerPrefs.GetString(UserIdPrefsKey, null);

            if (IsAuthenticated)
                Logger.Debug($"Восстановлен токен для пользователя: {UserId}", Tag);

            Logger.Debug($"Инициализирован. BaseUrl: {MetaserverConfig.BaseUrl}", Tag);
        }

        // === Auth ===

        public async Task<MetaserverResponse> RegisterAsync(string email, string password, string username = null)
        {
            // Newtonsoft includes null members by default, so an omitted username is sent as
            // "username": null rather than being left out.
            var body = new { email, password, username };
            var response = await SendRequestAsync("POST", "/auth/register", body, authenticated: false);

            if (response.Success)
                ExtractAndStoreToken(response);

            return response;
        }

        public async Task<MetaserverResponse> LoginAsync(string email, string password)
        {
            var body = new { email, password };
            var response = await SendRequestAsync("POST", "/auth/login", body, authenticated: false);

            if (response.Success)
                ExtractAndStoreToken(response);

            return response;
        }

        public async Task<MetaserverResponse> GuestAsync()
        {
            var response = await SendRequestAsync("POST", "/auth/guest", authenticated: false);

            if (response.Success)
                ExtractAndStoreToken(response);

            return response;
        }

        public async Task<MetaserverResponse> GamepushAsync(string gamepushToken, string platform)
        {
            // The member is named explicitly so the JSON key comes out as gamepush_token.
            var body = new { gamepush_token = gamepushToken, platform };
            var response = await SendRequestAsync("POST", "/auth/gamepush", body, authenticated: false);

            if (response.Success)
                ExtractAndStoreToken(response);

            return response;
        }

        public async Task<MetaserverResponse> RefreshTokenAsync()
        {
            var response = await SendRequestAsync("POST", "/auth/refresh", authenticated: true);

            // On success the new token replaces the old one; if the reply carries no token,
            // ExtractAndStoreToken keeps the previous token.
            if (response.Success)
                ExtractAndStoreToken(response);

            return response;
        }

        public async Task<bool> LogoutAsync()
        {
            var response = await SendRequestAsync("POST", "/auth/logout", authenticated: true);
            // Runs whether or not the server call succeeded, so the local sign-out always happens
            // and the return value reports only the server side.
            ClearToken();
            return response.Success;
        }

        // === Generic like Laravel ===

        public Task<MetaserverResponse> GetAsync(string path) =>
            SendRequestAsync("GET", path, authenticated: true);

        public Task<MetaserverResponse> PostAsync(string path, object body = null) =>
            SendRequestAsync("POST", path, body, authenticated: true);

        public Task<MetaserverResponse> PutAsync(string path, object body = null) =>
            SendRequestAsync("PUT", path, body, authenticated: true);

        public Task<MetaserverResponse> PatchAsync(string path, object body = null) =>
            SendRequestAsync("PATCH", path, body, authenticated: true);

        public Task<MetaserverResponse> DeleteAsync(string path) =>
            SendRequestAsync("DELETE", path, authenticated: true);

        // === Private ===

        private async Task<MetaserverResponse> SendRequestAsync(
            string method,
            string path,
            object body = null,
            bool authenticated = true)
        {
            // The path is appended as is, so callers pass it with a leading slash, e.g.
            // "/auth/login" gives BaseUrl + "/auth/login".
            var url = $"{MetaserverConfig.BaseUrl}{path}";

            try
            {
                using (var request = new UnityWebRequest(url, method))
                {
                    // UnityWebRequest.timeout is in seconds; a timed-out request ends as a failed
                    // result with responseCode 0, not as an exception.
                    request.timeout = 10;

                    if (body != null)
                    {
                        var json = JsonConvert.SerializeObject(body);
                        request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json));
                        request.SetRequestHeader("Content-Type", "application/json");
                    }

                    // An authenticated call made while no token is stored still goes out, just
                    // without the Authorization header.
                    if (authenticated && !string.IsNullOrEmpty(Token))
                    {
                        request.SetRequestHeader("Authorization", $"Bearer {Token}");
                    }

                    // The buffer handler is what makes the reply body readable through
                    // downloadHandler.text below.
                    request.downloadHandler = new DownloadHandlerBuffer();
                    request.SetRequestHeader("Accept", "application/json");

                    Logger.Debug($"{method} {path}", Tag);

                    // Polls the operation and yields to the awaiting context on each pass instead
                    // of blocking, until Unity reports the request done.
                    var operation = request.SendWebRequest();
                    while (!operation.isDone)
                    {
                        await Task.Yield();
                    }

                    // Result.Success is false for HTTP 4xx/5xx as well as for network errors, so a
                    // 422 with a JSON body still goes through the error branch below.
                    var response = new MetaserverResponse
                    {
                        StatusCode = (int)request.responseCode,
                        RawJson = request.downloadHandler?.text,
                        Success = request.result == UnityWebRequest.Result.Success
                    };

                    if (!response.Success)
                    {
                        response.Error = request.error;

                        // Пробуем извлечь detail из JSON-ответа ошибки
                        // Laravel возвращает {"message": "...", "errors": {...}}
                        if (!string.IsNullOrEmpty(response.RawJson))
                        {
                            try
                            {
                                // For example, a 422 body {"message":"The email has already been
                                // taken."} replaces Unity's generic error text; a non-JSON body,
                                // such as an HTML error page, fails to parse and the catch keeps
                                // request.error.
                                var errorBody = JsonConvert.DeserializeObject<ErrorResponse>(response.RawJson);
                                if (!string.IsNullOrEmpty(errorBody?.Message))
                                    response.Error = errorBody.Message;
                            }
                            catch { }
                        }

                        Logger.Error($"{method} {path} → {response.StatusCode}: {response.Error}", Tag);

                        // 401 → токен протух
                        if (response.StatusCode == 401 && authenticated)
                        {
                            // A 401 to a request that sends the token, refresh and logout included,
                            // removes the persisted credentials, and IsAuthenticated becomes false;
                            // a rejected sign-in (wrong password) leaves them.
                            ClearToken();
                        }
                    }
                    else
                    {
                        Logger.Debug($"{method} {path} → {response.StatusCode}", Tag);
                    }

                    return response;
                }
            }
            catch (Exception e)
            {
                Logger.Error($"{method} {path} → Exception: {e.Message}", Tag);
                // StatusCode 0 marks the exception path; it also appears when the request never
                // got an HTTP response.
                return new MetaserverResponse
                {
                    Success = false,
                    StatusCode = 0,
                    Error = e.Message
                };
            }
        }

        private class ErrorResponse
        {
            [JsonProperty("message")]
            public string Message { get; set; }
        }

        /// <summary>
        /// Expects {"data":{"token":"…","user":{"id":42}}}; an id of 42 is stored as "42". A
        /// missing user leaves userId null and keeps the old one. Parse errors are only logged, so
        /// the calling auth method still returns its successful response even if nothing was
        /// stored.
        /// </summary>
        private void ExtractAndStoreToken(MetaserverResponse response)
        {
            try
            {
                var wrapper = JsonConvert.DeserializeObject<AuthDataWrapper>(response.RawJson);

                var token = wrapper?.Data?.Token;
                var userId = wrapper?.Data?.User?.Id.ToString();

                if (!string.IsNullOrEmpty(token))
                {
                    Token = token;
                    PlayerPrefs.SetString(TokenPrefsKey, Token);
                    Logger.Debug("Токен сохранён", Tag);
                }

                if (!string.IsNullOrEmpty(userId))
                {
                    UserId = userId;
                    PlayerPrefs.SetString(UserIdPrefsKey, UserId);
                }

                // Flushes PlayerPrefs to disk right away so the new credentials survive a crash
                // before the next automatic save.
                PlayerPrefs.Save();
            }
            catch (Exception e)
            {
                Logger.Error($"Ошибка извлечения токена: {e.Message}", Tag);
            }
        }

        // === Private response models ===

        private class AuthDataWrapper
        {
            [JsonProperty("data")]
            public AuthData Data { get; set; }
        }

        private class AuthData
        {
            [JsonProperty("token")]
            public string Token { get; set; }

            [JsonProperty("user")]
            public AuthUser User { get; set; }
        }

        private class AuthUser
        {
            [JsonProperty("id")]
            public int Id { get; set; }
        }

        /// <summary>
        /// Clears both the in-memory properties and the persisted keys, so IsAuthenticated turns
        /// false and the next launch starts unauthenticated.
        /// </summary>
        private void ClearToken()
        {
            Token = null;
            UserId = null;
            PlayerPrefs.DeleteKey(TokenPrefsKey);
            PlayerPrefs.DeleteKey(UserIdPrefsKey);
            PlayerPrefs.Save();
            Logger.Debug("Токен очищен", Tag);
        }
    }
}
