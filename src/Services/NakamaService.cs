/*
 * Wraps a Nakama client for device-based login, server storage, RPCs and realtime matches. One
 * Client is built at construction, and the Session from AuthenticateAsync is shared by every
 * storage and RPC call. Those calls log and return null, false or an empty array when there is no
 * session; they do not log in themselves. JoinMatchAsync is the one public path that rebuilds the
 * client, authenticates, and creates and connects the socket on demand. Dispose starts a shutdown
 * in the background that closes the socket and drops the client and session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nakama;
using Configs;
using Common.Logging;
using Interfaces;
using Newtonsoft.Json;
using UnityEngine;
using Logger = Common.Logging.Logger;
using ILogger = Common.Logging.ILogger;

namespace Services
{
    public class NakamaService : INakamaService, IDisposable
    {
        /// <summary>
        /// Stops a second ShutdownAsync from starting while one is still awaiting the socket close;
        /// it is reset in finally, so a later Dispose can shut down again.
        /// </summary>
        private bool isShuttingDown = false;

        private readonly ILogger gameLogger;

        public IClient Client { get; private set; }
        public ISocket SocketClient { get; private set; }
        public ISession Session { get; private set; }
        /// <summary>
        /// Expiry is read from the session itself; nothing here refreshes a session, so once it
        /// expires the next AuthenticateAsync does a full device login.
        /// </summary>
        public bool IsAuthenticated => Session != null && !Session.IsExpired;

        /// <summary>
        /// Raised synchronously inside InitializeSocket right after the socket object is created,
        /// before ConnectAsync, so handlers get a socket that is not connected yet.
        /// </summary>
        public event Action OnSocketReady;

        /// <summary>
        /// Holds the running login so concurrent AuthenticateAsync callers await the same task
        /// instead of starting parallel device logins; it is cleared once that task finishes or
        /// throws.
        /// </summary>
        private Task<bool> authInFlight;

        public NakamaService(ILogger logger = null)
        {
            gameLogger = logger ?? new GameLogger();

            InitializeClient();
        }

        private void InitializeClient()
        {
            try
            {
                // Client.Timeout is in seconds. Because the exception is rethrown, a failure here
                // makes the constructor throw.
                Client = new Client(BackendConfig.Protocol, NakamaConfig.ApiHost, NakamaConfig.Port, "YOUR_SERVER_KEY");
                Client.Timeout = 10;
                Logger.Debug($"Клиент инициализирован: {BackendConfig.Protocol}://{NakamaConfig.ApiHost}:{NakamaConfig.Port}", "NakamaService");
            }
            catch (Exception e)
            {
                Logger.Error($"Ошибка инициализации клиента: {e.Message}", "NakamaService");
                throw;
            }
        }

        private void InitializeSocket()
        {
            try
            { 
                // Создаем сокет с дефолтными настройками
                SocketClient = Client.NewSocket();
                Logger.Debug($"Сокет инициализирован", "NakamaService");

                OnSocketReady?.Invoke();
            }
            catch (Exception e)
            {
                Logger.Error($"Ошибка инициализации сокета: {e.Message}", "NakamaService");
                throw;
            }
        }

        public async Task<bool> AuthenticateAsync()
        {
            try
            {
                // An expired session falls through and logs in again with the same stored device
                // id.
                if (IsAuthenticated)
                    return true;

                if (Client == null)
                {
                    Logger.Error("Клиент не инициализирован", "NakamaService");
                    return false;
                }

                // Single-flight: если авторизация уже идёт – ждём её результат
                if (authInFlight != null)
                    return await authInFlight;

                authInFlight = AuthenticateInternalAsync();
                var result = await authInFlight;
                authInFlight = null;
                return result;
            }
            catch (Exception e)
            {
                Logger.Error($"Ошибка авторизации: {e.Message}", "NakamaService");
                authInFlight = null;
                return false;
            }
        }

        private async Task<bool> AuthenticateInternalAsync()
        {
            var deviceId = GetOrCreateDeviceId();
            // Session is replaced only if the call succeeds; the id comes from
            // GetOrCreateDeviceId, so repeated launches authenticate with the same identifier.
            Session = await Client.AuthenticateDeviceAsync(deviceId);

            Logger.Debug($"Авторизован успешно: UserId: {Session.UserId}, Created: {Session.Created}", "NakamaService");
            
            return true;
        }

        public async Task<string> GetConfigAsync(string configType = "some_config")
        {
            try
            {
                if (Client == null || Session == null)
                {
                    Logger.Error("Клиент или сессия не инициализированы", "NakamaService");
                    return null;
                }

                // configType is sent as the raw RPC payload string, not JSON-encoded, and the
                // reply payload is returned unparsed.
                var response = await Client.RpcAsync(Session, "get_config", configType);
                Logger.Debug("Конфиг получен: " + response.Payload, "NakamaService");
                return response.Payload;
            }
            catch (Exception e)
            {
                Logger.Error($"Ошибка получения конфига: {e.Message}", "NakamaService");
                return null;
            }
        }

        public async Task SaveDataAsync(string collection, string key, string jsonData)
        {
            try
            {
                if (Client == null || Session == null)
                {
                    Logger.Error("Клиент или сессия не инициализированы", "NakamaService");
                    return;
                }

                // Используем правильный метод WriteStorageObjectsAsync
                var storageObject = new WriteStorageObject
                {
                    Collection = collection,
                    Key = key,
                    Value = jsonData,
                    PermissionRead = 1,  
                    PermissionWrite = 1 
                };

                // Failures are logged and thrown on, so callers can tell a failed save from a
                // successful one.
                var acks = await Client.WriteStorageObjectsAsync(Session, new[] { storageObject });
                // Elevated visibility: raw ACK info
                if (acks != null && acks.Acks != null)
                {
                    // Each ack carries the object's new version, which changes on every successful
                    // write.
                    foreach (var ack in acks.Acks)
                    {
                        Logger.Debug(
                            $"Write ACK: collection={ack.Collection}, key={ack.Key}, version={ack.Version}, user_id={ack.UserId}, create_time={ack.CreateTime}, update_time={ack.UpdateTime}",
                            "NakamaService"
                        );
                    }
                }
                // Size is the string's character count, not its byte count, and 0 for a null
                // jsonData.
                Logger.Debug($"Данные сохранены в: {collection}/{key}. Size={jsonData?.Length ?? 0}", "NakamaService");
            }
            catch (Exception e)
            {
                Logger.Error($"Ошибка сохранения данных: {e.Message}", "NakamaService");
                throw;
            }
        }

        public async Task<string> LoadDataAsync(string collection, string key)
        {
            try
            {
                if (Client == null || Session == null)
                {
                    Logger.Error("Клиент или сессия не инициализированы", "NakamaService");
                    return null;
                }
                
                // Используем правильный метод ReadStorageObjectsAsync
                var storageObjectId = new StorageObjectId
                {
                    Collection = collection,
                    Key = key
                };

                var result = await Client.ReadStorageObjectsAsync(Session, new[] { storageObjectId });
                
                // Only the first returned object is used. A missing object and a failed read both
                // return null, so callers cannot tell not-found from an error.
                var total = result != null && result.Objects != null ? result.Objects.Count() : 0;
                Logger.Debug($"ReadStorageObjects: requested {collection}/{key}, objects_count={total}", "NakamaService");
                if (result.Objects.Any())
                {
                    var storageObject = result.Objects.First();
                    var value = storageObject.Value;
                    Logger.Debug($"Read OK: collection={storageObject.Collection}, key={storageObject.Key}, version={storageObject.Version}, len={value?.Length ?? 0}", "NakamaService");
                    return value;
                }
                else
                {
                    Logger.Debug($"Данные не найдены в: {collection}/{key}", "NakamaService");
                    return null;
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Ошибка загрузки данных: {e.Message}", "NakamaService");
                return null;
            }
        }

        private string GetOrCreateDeviceId()
        {
            // Используем фиксированный ключ для физического устройства
            var key = "nakama.deviceId";
            var deviceId = PlayerPrefs.GetString(key);
            
            // Проверяем, что deviceId является реальным deviceId, а не заглушкой
            // Реальный deviceId должен быть в формате UUID или быть настоящим device identifier
            if (string.IsNullOrEmpty(deviceId) || deviceId == "n/a")
            {
                // Produces a 36-character hyphenated GUID; an empty value or the literal "n/a" are
                // both treated as having no id yet.
                deviceId = Guid.NewGuid().ToString();
                PlayerPrefs.SetString(key, deviceId);
                // Saved immediately so a crash after login does not produce a new id, and with it
                // a different identity, on the next launch.
                PlayerPrefs.Save(); // Явно сохраняем PlayerPrefs
                Logger.Debug($"Создан новый DeviceId: {deviceId} (ключ: {key})", "NakamaService");
            }
            else
            {
                Logger.Debug($"Используется существующий DeviceId: {deviceId} (ключ: {key})", "NakamaService");
            }
            
            return deviceId;
        }

        /// <summary>
        /// Prepares each step in order — client, valid session, socket object, open connection —
        /// and then joins; each step is skipped if already done. Unlike most methods here, failures
        /// are rethrown to the caller, while a failed login returns null.
        /// </summary>
        public async Task<IMatch> JoinMatchAsync(string matchId, IDictionary<string, string> metadata = null)
        {
            try
            {
                if (Client == null)
                {
                    InitializeClient();
                }

                if (Session == null || Session.IsExpired)
                {
                    if (!await AuthenticateAsync())
                    {
                        return null;
                    }
                }

                if (SocketClient == null)
                {
                    InitializeSocket();
                }

                if (!SocketClient.IsConnected)
                {
                    // Connects with a 30-second timeout and marks the user online; a socket that
                    // is already connected is reused as is.
                    await SocketClient.ConnectAsync(Session, appearOnline: true, connectTimeout: 30, langTag: "en");
                }

                if (SocketClient != null)
                {
                    var match = await SocketClient.JoinMatchAsync(matchId, metadata);
                    Logger.Debug($"Присоединились к WebSocket матчу: {matchId}", "NakamaService");
                    return match;
                }

                Logger.Error("Не удалось инициализировать SocketClient", "NakamaService");
                return null;
            }
            catch (Exception e)
            {
                Logger.Error($"Ошибка присоединения к WebSocket матчу: {e.Message}", "NakamaService");
                throw;
            }
        }

        public async Task<bool> LeaveMatchAsync(string matchId)
        {
            try
            {
                if (SocketClient == null)
                {
                    Logger.Error("SocketClient не инициализирован", "NakamaService");
                    return false;
                }

                // Returns false both when no socket exists and when the leave call throws, so
                // callers cannot tell the two cases apart.
                await SocketClient.LeaveMatchAsync(matchId);
                Logger.Debug($"Покинули WebSocket матч: {matchId}", "NakamaService");
                return true;
            }
            catch (Exception e)
            {
                Logger.Error($"Ошибка покидания WebSocket матча: {e.Message}", "NakamaService");
                return false;
            }
        }

        /// <summary>
        /// Records the match as a storage object rather than creating a realtime match on the
        /// server; matchId "abc" is written to collection "matches" under key "match_abc".
        /// </summary>
        public async Task<bool> CreateMatchAsync(string matchId, string mapName = "default")
        {
            try
            {
                if (Client == null || Session == null)
                {
                    Logger.Error("Клиент или сессия не инициализированы", "NakamaService");
                    return false;
                }

                // Создаем матч через хранение данных
                var matchData = new Network.MatchData(matchId, mapName, 4);
                var matchJson = matchData.ToJson();
                
                // A failed write throws out of SaveDataAsync and returns false below.
                await SaveDataAsync("matches", $"match_{matchId}", matchJson);
                Logger.Debug($"Матч создан: {matchId}", "NakamaService");
                return true;
            }
            catch (Exception e)
            {
                Logger.Error($"Ошибка создания матча: {e.Message}", "NakamaService");
                return false;
            }
        }

        private class MatchesResponse
        {
            /// <summary>
            /// Also binds a lowercase "matches" key, because Newtonsoft matches property names
            /// case-insensitively when there is no exact match.
            /// </summary>
            public Network.MatchData[] Matches { get; set; }
        }

        public async Task<Network.MatchData[]> GetAvailableMatchesAsync()
        {
            try
            {
                if (Client == null || Session == null)
                {
                    Logger.Error("Клиент или сессия не инициализированы", "NakamaService");
                    return new Network.MatchData[0];
                }

                // Используем RPC для получения списка матчей (для WebSocket транспорта)
                var response = await Client.RpcAsync(Session, "get_available_matches", "");
                Logger.Debug($"RPC get_available_matches payload raw: {response?.Payload}", "NakamaService");
                
                if (response != null && !string.IsNullOrEmpty(response.Payload))
                {
                    Network.MatchData[] result;
                    // Leading whitespace is trimmed only for the shape test. A payload like
                    // "[{…},{…}]" parses as a two-element array, while "{\"matches\":[…]}" goes
                    // through MatchesResponse; "{}" leaves Matches null, which is returned as an
                    // empty array.
                    var trimmedPayload = response.Payload.TrimStart();
                    
                    if (trimmedPayload.StartsWith("["))
                    {
                        result = JsonConvert.DeserializeObject<Network.MatchData[]>(response.Payload);
                    }
                    else
                    {
                        var matchesResponse = JsonConvert.DeserializeObject<MatchesResponse>(response.Payload);
                        result = matchesResponse?.Matches;
                    }
                    
                    Logger.Debug($"Получено матчей с сервера: {result?.Length ?? 0}", "NakamaService");
                    return result ?? new Network.MatchData[0];
                }
                else
                {
                    Logger.Debug("Сервер не вернул список матчей", "NakamaService");
                    return new Network.MatchData[0];
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Ошибка получения списка матчей: {e.Message}", "NakamaService");
                return new Network.MatchData[0];
            }
        }

        /// <summary>
        /// Errors are logged and swallowed, so callers can send input without awaiting or handling
        /// failures. The receiver must decode with the same binary or JSON choice the sender used.
        /// </summary>
        public async Task SendClientInputAsync(string matchId, Network.Data.ClientInputData clientInput, bool useBinaryProtocol)
        {
            try
            {
                if (SocketClient == null)
                {
                    Logger.Error("SocketClient не инициализирован", "NakamaService");
                    return;
                }
                if (string.IsNullOrEmpty(matchId))
                {
                    Logger.Error("matchId пустой", "NakamaService");
                    return;
                }

                // Сериализация
                byte[] data;
                if (useBinaryProtocol)
                {
                    // The binary path uses BinaryProtocol's layout; the JSON path sends ToJson as
                    // UTF-8 bytes, both under the CLIENT_INPUT op code.
                    data = Network.Binary.BinaryProtocol.SerializeClientInput(clientInput);
                }
                else
                {
                    var jsonData = clientInput.ToJson();
                    data = System.Text.Encoding.UTF8.GetBytes(jsonData);
                }

                await SocketClient.SendMatchStateAsync(matchId, Network.OpCodes.CLIENT_INPUT, data);
            }
            catch (Exception e)
            {
                Logger.Error($"Ошибка отправки CLIENT_INPUT: {e.Message}", "NakamaService");
            }
        }

        public async Task<string> CallRpcAsync(string rpcName, object payload)
        {
            try
            {
                if (Client == null || Session == null)
                {
                    Logger.Error("Клиент или сессия не инициализированы", "NakamaService");
                    return null;
                }

                // Newtonsoft turns a null payload into the text "null", so the RPC always receives
                // a JSON string.
                var payloadJson = JsonConvert.SerializeObject(payload);
                var response = await Client.RpcAsync(Session, rpcName, payloadJson);
                
                // Логируем для отладки
                Logger.Debug($"RPC {rpcName} payload: {payloadJson}", "NakamaService");
                Logger.Debug($"RPC {rpcName} response: {response?.Payload}", "NakamaService");
                
                return response?.Payload;
            }
            catch (ApiResponseException apiEx)
            {
                // API failures come back as a JSON string such as
                // {"success":false,"message":"…","code":404}, so callers parse failures the same
                // way as replies; only a missing client or session returns null.
                Logger.Error($"API ошибка RPC {rpcName}: {apiEx.Message} (Code: {apiEx.StatusCode})", "NakamaService");
                // Возвращаем ошибку в формате, который ожидает RpcHelper
                return JsonConvert.SerializeObject(new { success = false, message = apiEx.Message, code = apiEx.StatusCode });
            }
            catch (Exception e)
            {
                Logger.Error($"Ошибка RPC {rpcName}: {e.Message}", "NakamaService");
                return JsonConvert.SerializeObject(new { success = false, message = e.Message });
            }
        }

        private async Task ShutdownAsync()
        {
            if (isShuttingDown)
                return;
            
            isShuttingDown = true;
            try
            {
                // The socket reference is dropped in finally, so a close that throws still leaves
                // no stale socket behind.
                if (SocketClient != null)
                {
                    try
                    {
                        if (SocketClient.IsConnected)
                            await SocketClient.CloseAsync();
                    }
                    catch (Exception e)
                    {
                        Logger.Error($"Ошибка закрытия сокета: {e.Message}", "NakamaService");
                    }
                    finally
                    {
                        SocketClient = null;
                    }
                }
                
                if (Client != null)
                {
                    // Detaches the client's logger before the client reference is dropped.
                    Client.Logger = null;
                }

                // With Session and Client null, later storage and RPC calls return their defaults,
                // and JoinMatchAsync would build a new client.
                Session = null;
                Client = null;
            }
            catch (Exception e)
            {
                Logger.Error($"Ошибка при завершении работы: {e.Message}", "NakamaService");
            }
            finally
            {
                isShuttingDown = false;
                Logger.Debug("Завершение работы выполнено", "NakamaService");
            }
        }

        public void Dispose()
        {
            // The shutdown task is not awaited, so Dispose returns before the socket has closed;
            // errors inside ShutdownAsync are caught and logged there.
            _ = ShutdownAsync();
            Logger.Debug("Сервис освобожден", "NakamaService");
        }
    }
}
