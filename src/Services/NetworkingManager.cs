/*
 * Tracks the multiplayer connection state on top of the injected Nakama and matchmaking services.
 * InitializeAsync makes sure Nakama is authenticated, with a timeout and retries, then subscribes
 * to match id events, marks the state Connected and takes over any match already active. Every
 * state change goes through SetConnectionState, which raises the C# event, publishes a bus event,
 * and leaves the match in the background when the state drops from InMatch to Error.
 * SetCurrentMatchId moves the state between InMatch and Connected. Dispose unsubscribes and clears
 * listeners only after a successful initialization.
 */
using System;
using System.Threading.Tasks;
using Common.Logging;
using Utils;
using Reflex.Attributes;
using Events;

namespace Services
{
    public class NetworkingManager : Interfaces.INetworkingManager, IDisposable
    {
        private const bool DEFAULT_ENABLE_MULTIPLAYER = true;
        private const float DEFAULT_CONNECTION_TIMEOUT = 10f;
        private const int DEFAULT_MAX_RETRY_ATTEMPTS = 3;

        [Inject] private Interfaces.INakamaService nakamaService;
        [Inject] private Interfaces.IMatchmakingService matchmakingService;
        [Inject] private Events.IEventBus eventBus;
        
        private bool isInitialized = false;
        /// <summary>
        /// Counts failed attempts within one InitializeAsync call; it is reset at the start of each
        /// call.
        /// </summary>
        private int retryAttempts = 0;

        public Interfaces.NetworkConnectionState ConnectionState { get; private set; }
        public string CurrentMatchId { get; private set; }

        // Публичные свойства настроек
        public bool EnableMultiplayer { get; private set; } = DEFAULT_ENABLE_MULTIPLAYER;
        public float ConnectionTimeout { get; private set; } = DEFAULT_CONNECTION_TIMEOUT;
        public int MaxRetryAttempts { get; private set; } = DEFAULT_MAX_RETRY_ATTEMPTS;


        public event Action<Interfaces.NetworkConnectionState> OnConnectionStateChanged;

        public async Task<bool> InitializeAsync()
        {
            if (!EnableMultiplayer)
            {
                Logger.Info($"Мультиплеер отключен (PvE режим)", "NetworkingManager");
                return false;
            }

            if (isInitialized)
            {
                Logger.Debug("Уже инициализирован", "NetworkingManager");
                return true;
            }

            retryAttempts = 0;
            
            while (retryAttempts < MaxRetryAttempts)
            {
                try
                {
                    // SetConnectionState ignores repeats, and a failed attempt does not change the
                    // state unless it is the last one, so listeners see Connecting only once
                    // across retries.
                    SetConnectionState(Interfaces.NetworkConnectionState.Connecting);

                    if (nakamaService == null)
                    {
                        Logger.Error("NakamaService не инжектирован", "NetworkingManager");
                        SetConnectionState(Interfaces.NetworkConnectionState.Error);
                        return false;
                    }

                    if (!nakamaService.IsAuthenticated)
                    {
                        Logger.Warning(
                            $"Не авторизован. IsAuthenticated={nakamaService.IsAuthenticated}, " +
                            $"SessionIsNull={nakamaService.Session == null}, " +
                            $"IsExpired=" + (nakamaService.Session != null ? nakamaService.Session.IsExpired.ToString() : "n/a"),
                            "NetworkingManager"
                        );

                        // Авторизации пока нет – повторим
                        var reauthTask = nakamaService.AuthenticateAsync();
                        // On a timeout the login task is not cancelled; throwing here sends
                        // control to the retry catch as one failed attempt. With the defaults,
                        // that is at most 3 attempts of 10 s each plus waits of 1 s and 2 s, about
                        // 32 s in the worst case.
                        var timeoutTask = AsyncDelay.Seconds(ConnectionTimeout);
                        if (await Task.WhenAny(reauthTask, timeoutTask) == timeoutTask)
                        {
                            Logger.Error($"Таймаут авторизации ({ConnectionTimeout}с)", "NetworkingManager");
                            throw new TimeoutException("Таймаут авторизации");
                        }

                        var ok = await reauthTask;
                        Logger.Debug($"Повторная авторизация: {ok}, IsAuthenticated={nakamaService.IsAuthenticated}", "NetworkingManager");

                        // AuthenticateAsync reports failure by returning false rather than
                        // throwing, so this check turns a failed login into an exception that the
                        // retry loop counts.
                        if (!nakamaService.IsAuthenticated)
                            throw new Exception("NakamaService не авторизован после повторной попытки");
                    }

                    // The subscription is made before the state becomes Connected, so a
                    // MatchIdChangedEvent published by a Connected listener is already received.
                    SubscribeToEvents();
                    isInitialized = true;
                    SetConnectionState(Interfaces.NetworkConnectionState.Connected);

                    // Синхронизация CurrentMatchId с уже активным матчем
                    if (matchmakingService != null && matchmakingService.IsInMatch())
                    {
                        var existingMatchId = matchmakingService.CurrentMatch?.MatchId;
                        // Takes over an already active match only if no id is set yet;
                        // SetCurrentMatchId then moves the state to InMatch.
                        if (!string.IsNullOrEmpty(existingMatchId) && string.IsNullOrEmpty(CurrentMatchId))
                        {
                            Logger.Info($"Синхронизируем CurrentMatchId с уже активным матчем: {existingMatchId}", "NetworkingManager");
                            SetCurrentMatchId(existingMatchId);
                        }
                    }

                    Logger.Debug("Инициализация завершена успешно", "NetworkingManager");
                    return true;
                }
                catch (Exception e)
                {
                    retryAttempts++;
                    Logger.Error($"Ошибка инициализации (попытка {retryAttempts}/{MaxRetryAttempts}): {e.Message}", "NetworkingManager");
                    
                    if (retryAttempts >= MaxRetryAttempts)
                    {
                        Logger.Error("Превышено максимальное количество попыток инициализации", "NetworkingManager");
                        SetConnectionState(Interfaces.NetworkConnectionState.Error);
                        return false;
                    }
                    
                    // Ждем перед следующей попыткой
                    await AsyncDelay.Seconds(retryAttempts);
                }
            }

            // Reached only when MaxRetryAttempts is zero or less, since every attempt inside the
            // loop returns or retries.
            return false;
        }

        public void Dispose()
        {
            // If initialization never succeeded, this returns at once and leaves existing
            // OnConnectionStateChanged handlers attached.
            if (!isInitialized)
                return;

            UnsubscribeFromEvents();
            OnConnectionStateChanged = null;
            
            isInitialized = false;
            Logger.Debug("Ресурсы освобождены", "NetworkingManager");
        }

        private void SubscribeToEvents()
        {
            eventBus?.Subscribe<MatchIdChangedEvent>(OnMatchIdChanged);
        }

        private void UnsubscribeFromEvents()
        {
            eventBus?.Unsubscribe<MatchIdChangedEvent>(OnMatchIdChanged);
        }

        private void OnMatchIdChanged(MatchIdChangedEvent evt)
        {
            SetCurrentMatchId(evt.MatchId);
        }

        private void SetConnectionState(Interfaces.NetworkConnectionState newState)
        {
            // Filters out repeats, so both the C# event and the bus event fire only on a real
            // change.
            if (ConnectionState == newState) return;

            var previousState = ConnectionState;
            ConnectionState = newState;
            OnConnectionStateChanged?.Invoke(newState);

            // Публикуем событие о изменении состояния соединения
            eventBus?.Publish(new NetworkConnectionStateChangedEvent
            {
                NewState = newState,
                PreviousState = previousState
            });

            if (newState == Interfaces.NetworkConnectionState.Error && 
                previousState == Interfaces.NetworkConnectionState.InMatch)
            {
                // Not awaited, so SetConnectionState returns before the leave finishes; exceptions
                // from the leave are caught and logged inside LeaveMatchOnError.
                _ = LeaveMatchOnError();
            }
            
            // Nakama SDK сам отслеживает соединения, дополнительное управление не требуется

            Logger.Debug($"Состояние подключения изменено: {newState}", "NetworkingManager");
        }

        private async Task LeaveMatchOnError()
        {
            try
            {
                Logger.Warning("Критическая ошибка подключения, покидаем матч...", "NetworkingManager");
                
                if (matchmakingService != null && matchmakingService.IsInMatch())
                {
                    await matchmakingService.LeaveMatchAsync();
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Ошибка при покидании матча из-за ошибки подключения: {e.Message}", "NetworkingManager");
            }
        }

        public void SetCurrentMatchId(string matchId)
        {
            // A null or empty id sets the state to Connected whatever it was before, including
            // Error; any other id sets InMatch.
            CurrentMatchId = matchId;
            
            if (!string.IsNullOrEmpty(matchId))
            {
                SetConnectionState(Interfaces.NetworkConnectionState.InMatch);
            }
            else
            {
                SetConnectionState(Interfaces.NetworkConnectionState.Connected);
            }
        }
    }
}
