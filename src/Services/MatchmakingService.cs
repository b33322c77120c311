/*
 * Joins and leaves multiplayer matches through the injected Nakama service and reports progress
 * through State, three events and the event bus. JoinMatchAsync gets a match id either directly
 * from its arguments or from the server's join_match RPC, then opens the realtime match
 * connection. Only after that connection succeeds does it set PlayerCount, move to InMatch,
 * publish MatchIdChangedEvent, initialize the match event handler and raise OnMatchJoined.
 * LeaveMatchAsync undoes this in steps: despawn the local player, leave the realtime match, call
 * the leave_match RPC, then clear the match and return to Idle. Every state change passes through
 * SetState.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Events;
using Interfaces;
using Network;
using Newtonsoft.Json;
using Reflex.Attributes;

namespace Services
{
    /// <summary>
    /// Сервис матчмейкинга для Nakama игр.
    /// Отвечает за поиск и присоединение к матчам через RPC и WebSocket Nakama.
    /// </summary>
    public class MatchmakingService : IMatchmakingService
    {
        #region Fields

        /// <summary>
        /// Filled by the Reflex container after construction through the Inject attribute, so they
        /// are null if a method runs before injection. The join and list methods check the Nakama
        /// service, and bus and handler calls use null-conditional access.
        /// </summary>
        [Inject] private INakamaService nakamaService;
        [Inject] private IEventBus eventBus;
        [Inject] private IPlayerSpawnManagerProvider playerSpawnManagerProvider;
        [Inject] private IMatchEventHandler matchEventHandler;
        [Inject] private IConfigService configService;

        #endregion

        #region Properties

        /// <summary>
        /// Changed only through SetState, which raises OnStateChanged.
        /// </summary>
        public MatchmakingState State { get; private set; }
        public MatchData CurrentMatch { get; private set; }
        /// <summary>
        /// Taken from the RPC's player_count on a successful join, 0 for a match joined directly by
        /// id and metadata, and reset to 0 on leave.
        /// </summary>
        public int PlayerCount { get; private set; }

        #endregion

        #region Events

        public event Action<MatchmakingState> OnStateChanged;
        public event Action<MatchData> OnMatchJoined;
        public event Action<string> OnMatchLeft;

        #endregion

        #region Public API

        /// <summary>
        /// Создает или присоединяется к матчу.
        /// Реестр матчей живёт на сервере Nakama.
        /// </summary>
        public async Task<bool> JoinMatchAsync(string matchId = null, IDictionary<string, string> metadata = null)
        {
            try
            {
                // Joining is set before the authentication check, so listeners see Joining and
                // then Error when the service is missing or not authenticated.
                SetState(MatchmakingState.Joining);

                if (nakamaService == null || !nakamaService.IsAuthenticated)
                {
                    Debug.LogError("[MatchmakingService] NakamaService недоступен");
                    SetState(MatchmakingState.Error);
                    return false;
                }

                string finalMatchId;
                int playerCount;

                // The direct path needs both a match id and metadata. With only an id, the RPC is
                // asked to join that match; with neither, it gets an empty payload. For example,
                // matchId "m1" with null metadata sends {match_id: "m1"}.
                if (!string.IsNullOrEmpty(matchId) && metadata != null)
                {
                    // Для серверных матчей используем переданные данные напрямую.
                    finalMatchId = matchId;
                    playerCount = 0;
                    // For the direct path, CurrentMatch is built from the id alone, with an empty
                    // string and 0 for its other constructor arguments.
                    CurrentMatch = new MatchData(matchId, "", 0);
                }
                else
                {
                    // Создаем или присоединяемся через RPC на сервере.
                    object rpcPayload = !string.IsNullOrEmpty(matchId)
                        ? new { match_id = matchId }
                        : new { };

                    var rpcResponse = await nakamaService.CallRpcAsync("join_match", rpcPayload);
                    if (string.IsNullOrEmpty(rpcResponse))
                    {
                        Debug.LogError("[MatchmakingService] Сервер не вернул результат присоединения к матчу");
                        SetState(MatchmakingState.Error);
                        return false;
                    }

                    var joinResult = JsonConvert.DeserializeObject<JoinMatchResponse>(rpcResponse);

                    // Matches both a null parse result and a response whose success flag is false;
                    // the server's error text is logged when present.
                    if (joinResult is not {success: true})
                    {
                        Debug.LogError(
                            $"[MatchmakingService] Ошибка присоединения к матчу: {joinResult?.error ?? "Неизвестная ошибка"}");
                        SetState(MatchmakingState.Error);
                        return false;
                    }

                    // A successful response is still rejected without match data carrying a match
                    // id, because that id is needed to open the realtime connection.
                    if (joinResult.match_data == null || string.IsNullOrEmpty(joinResult.match_data.MatchId))
                    {
                        Debug.LogError("[MatchmakingService] Сервер не вернул match_id");
                        SetState(MatchmakingState.Error);
                        return false;
                    }

                    finalMatchId = joinResult.match_data.MatchId;
                    playerCount = joinResult.player_count;
                    CurrentMatch = joinResult.match_data;
                }

                // Подключаемся к WebSocket матчу (для реального времени)
                var nakamaMatch = await nakamaService.JoinMatchAsync(finalMatchId, metadata);
                // CurrentMatch is already set here. After a failed connection it keeps the new
                // match while State is Error, and IsInMatch still returns false.
                if (nakamaMatch == null)
                {
                    Debug.LogError($"[MatchmakingService] Не удалось подключиться к WebSocket матчу: {finalMatchId}");
                    SetState(MatchmakingState.Error);
                    return false;
                }

                // PlayerCount and the InMatch state are applied only after the realtime connection
                // succeeded.
                PlayerCount = playerCount;
                SetState(MatchmakingState.InMatch);

                // Публикуем событие смены матча
                eventBus?.Publish(new MatchIdChangedEvent {MatchId = finalMatchId, PreviousMatchId = null});
                // The handler is initialized after the match id change is published and before
                // OnMatchJoined is raised.
                matchEventHandler?.Initialize();

                OnMatchJoined?.Invoke(CurrentMatch);
                Debug.Log($"[MatchmakingService] Присоединились к матчу через RPC + WebSocket: {finalMatchId}");

                return true;
            }
            catch (Exception ex)
            {
                Debug.LogError($"[MatchmakingService] Ошибка присоединения к матчу: {ex.Message}");
                SetState(MatchmakingState.Error);
                return false;
            }
        }

        /// <summary>
        /// Покидает текущий матч с полной очисткой и cleanup.
        /// </summary>
        public async Task LeaveMatchAsync()
        {
            // The guard checks CurrentMatch, not State, so a match left over from a failed join or
            // a failed leave can still be left.
            if (CurrentMatch == null)
            {
                Debug.LogWarning("[MatchmakingService] Не находимся в матче");
                return;
            }

            try
            {
                Debug.Log($"[MatchmakingService] Начинаем покидание матча: {CurrentMatch.MatchId}");
                SetState(MatchmakingState.Leaving);

                // Сохраняем информацию о матче для cleanup
                var matchId = CurrentMatch.MatchId;

                // 1. Cleanup локального игрока (деспавн с сервера)
                var spawnManager = playerSpawnManagerProvider?.Get();
                // Despawning is skipped when no provider or spawn manager is available.
                if (spawnManager != null)
                {
                    spawnManager.DespawnLocalPlayer();
                    Debug.Log($"[MatchmakingService] Локальный игрок деспавнен");
                }

                // 2. Отключаемся от WebSocket матча
                var leaveSuccess = await nakamaService.LeaveMatchAsync(matchId);
                // A failed realtime leave only logs a warning; the RPC below is still sent.
                if (!leaveSuccess)
                {
                    Debug.LogWarning($"[MatchmakingService] Не удалось отключиться от WebSocket матча: {matchId}");
                    // Продолжаем cleanup даже при неудаче
                }

                // 3. Вызываем серверный RPC для покидания матча
                var leaveRequest = new {match_id = matchId};

                var rpcResponse = await nakamaService.CallRpcAsync("leave_match", leaveRequest);
                // An empty RPC reply or a failed result returns with State Error but keeps
                // CurrentMatch, so LeaveMatchAsync can be called again for the same match.
                if (string.IsNullOrEmpty(rpcResponse))
                {
                    Debug.LogError("[MatchmakingService] Сервер не вернул результат покидания матча");
                    SetState(MatchmakingState.Error);
                    return;
                }

                var leaveResult = JsonConvert.DeserializeObject<LeaveMatchResponse>(rpcResponse);

                if (leaveResult is not {success: true})
                {
                    var errorMessage = leaveResult?.error ?? "Неизвестная ошибка";
                    Debug.LogError($"[MatchmakingService] Ошибка покидания матча: {errorMessage}");
                    SetState(MatchmakingState.Error);
                    return;
                }

                // 4. Отправляем событие PlayerLeftEvent
                var playerLeftEvent = new PlayerLeftEvent
                {
                    PlayerId = nakamaService?.Session?.UserId ?? "unknown",
                    MatchId = matchId
                };
                // After a successful RPC the order is: PlayerLeftEvent, then OnMatchLeft while
                // CurrentMatch still holds the match, then clearing, Idle, MatchIdChangedEvent and
                // disposing the match event handler.
                eventBus?.Publish(playerLeftEvent);

                // 5. Обновляем состояние
                OnMatchLeft?.Invoke(matchId);

                // Очищаем данные о матче
                CurrentMatch = null;
                PlayerCount = 0;
                SetState(MatchmakingState.Idle);

                // Публикуем событие смены матча
                eventBus?.Publish(new MatchIdChangedEvent {MatchId = null, PreviousMatchId = matchId});

                // Отмечаем MatchEventHandler как отключенный
                matchEventHandler?.Dispose();

                Debug.Log($"[MatchmakingService] Успешно покинули матч: {matchId}");
            }
            catch (Exception ex)
            {
                // Any exception from the steps above ends here. The match is cleared whichever
                // step threw, and State becomes Error rather than Idle. Subscribers still get
                // MatchIdChangedEvent, PlayerLeftEvent and OnMatchLeft, in a different order than
                // on success.
                Debug.LogError($"[MatchmakingService] Критическая ошибка покидания матча: {ex.Message}");

                // Даже при ошибке пытаемся очистить состояние
                var matchId = CurrentMatch?.MatchId ?? "unknown";
                CurrentMatch = null;
                PlayerCount = 0;
                SetState(MatchmakingState.Error);

                // Публикуем событие смены матча даже при ошибке,
                // чтобы подписчики гарантированно получили событие.
                eventBus?.Publish(new MatchIdChangedEvent {MatchId = null, PreviousMatchId = matchId});

                matchEventHandler?.Dispose();

                // Отправляем событие о том, что игрок покинул матч
                var playerLeftEvent = new PlayerLeftEvent
                {
                    PlayerId = nakamaService?.Session?.UserId ?? "unknown",
                    MatchId = matchId
                };
                eventBus?.Publish(playerLeftEvent);

                OnMatchLeft?.Invoke(matchId);
            }
        }

        /// <summary>
        /// Получает список доступных матчей
        /// </summary>
        public async Task<MatchData[]> GetAvailableMatchesAsync()
        {
            try
            {
                if (nakamaService == null || !nakamaService.IsAuthenticated)
                {
                    Debug.LogError("[MatchmakingService] NakamaService недоступен");
                    // A missing or unauthenticated service, a null result and any exception all
                    // produce an empty array instead of an error.
                    return new MatchData[0];
                }

                // Получаем матчи через NakamaService
                var matches = await nakamaService.GetAvailableMatchesAsync();

                return matches ?? new MatchData[0];
            }
            catch (Exception ex)
            {
                Debug.LogError($"[MatchmakingService] Ошибка получения списка матчей: {ex.Message}");
                return new MatchData[0];
            }
        }

        /// <summary>
        /// Проверяет, находится ли игрок в матче
        /// </summary>
        public bool IsInMatch()
        {
            // Both checks are needed because CurrentMatch can stay set while State is Error or
            // Leaving.
            return CurrentMatch != null && State == MatchmakingState.InMatch;
        }

        /// <summary>
        /// Получает ID локального игрока
        /// </summary>
        public string GetLocalPlayerId()
        {
            // Используем ID пользователя из Nakama
            if (nakamaService?.Session != null)
            {
                return nakamaService.Session.UserId;
            }

            // Fallback id used when there is no Nakama session.
            return "local_player";
        }

        #endregion

        #region Private Methods

        private void SetState(MatchmakingState newState)
        {
            // Setting the current state again does nothing, so a second Error after Error raises
            // no event and writes no log.
            if (State != newState)
            {
                State = newState;
                OnStateChanged?.Invoke(newState);
                Debug.Log($"[MatchmakingService] Состояние изменено: {newState}");
            }
        }

        #endregion
    }

    #region Response Classes

    /// <summary>
    /// Property names follow the JSON keys of the join_match RPC reply that JoinMatchAsync
    /// deserializes.
    /// </summary>
    public class JoinMatchResponse
    {
        public bool success { get; set; }
        public MatchData match_data { get; set; }
        public int player_count { get; set; }
        public string error { get; set; }
    }

    /// <summary>
    /// Reply of the leave_match RPC; only success and error are read.
    /// </summary>
    public class LeaveMatchResponse
    {
        public bool success { get; set; }
        public string error { get; set; }
    }

    #endregion
}
