/*
 * Creates, tracks and destroys the player objects of a match. Spawn requests from the event
 * processors go through SpawnPlayer, which instantiates the prefab, injects dependencies, sets the
 * name, layer and Rigidbody2D mode for local or remote use, and records the object in two
 * dictionaries keyed by player id. Controllers stay disabled until the map-ready gate fires; then
 * OnMapReady enables PlayerController on the local entry and RemotePlayerController on remote
 * ones. Despawning removes the id from both dictionaries, and a PlayerLeftEvent on the event bus
 * also triggers it for non-local ids.
 */
using System;
using System.Collections.Generic;
using Characters.Player;
using Common.Logging;
using Events;
using Interfaces;
using Reflex.Attributes;
using Reflex.Extensions;
using Reflex.Injectors;
using Reflex.Core;
using UnityEngine;
using Logger = Common.Logging.Logger;

namespace Network
{
    /// <summary>
    /// Менеджер спавна игроков для мультиплеерного матча
    /// </summary>
    public class PlayerSpawnManager : MonoBehaviour
    {
        [Header("Настройки спавна")]
        [SerializeField] private GameObject playerPrefab;
        /// <summary>
        /// If left unset, spawned players stay at the scene root.
        /// </summary>
        [SerializeField] private Transform playersContainer;
        
        /// <summary>
        /// Used only by IsLocalPlayer: when this is null or has no current match id, no id counts
        /// as local.
        /// </summary>
        [Inject] private INetworkingManager networkingManager;
        [Inject] private IEventBus eventBus;
        [Inject] private IMatchmakingService matchmakingService;
        [Inject] private INakamaService nakamaService;
        /// <summary>
        /// Null means there is no gating, so SpawnPlayer treats the map as ready and enables
        /// controllers at once.
        /// </summary>
        [Inject] private IMapReadyGate mapReadyGate;
        /// <summary>
        /// InstantiatePlayer injects this container into each new player; when it is null, players
        /// are created without injection.
        /// </summary>
        [Inject] private Container container;
        
        /// <summary>
        /// Holds at most one object per player id. Both public spawn methods check this first, so
        /// duplicate spawn requests are dropped.
        /// </summary>
        private readonly Dictionary<string, GameObject> spawnedPlayers = new();
        // playerId → isLocal, нужно чтобы при вызове OnMapReady знать, кому включать PlayerController, а кому RemotePlayerController
        private readonly Dictionary<string, bool> playerIsLocal = new();
        /// <summary>
        /// Keeps OnMapReady from being added to the gate twice, and lets OnDestroy remove it only
        /// if it was added.
        /// </summary>
        private bool subscribedToMapReady;
        
        private void Awake()
        {
            // Only logs. The null-conditional calls in SubscribeToEvents make the subscription a
            // no-op if the bus is still null at Start.
            if (eventBus == null)
            {
                Logger.Error("eventBus is null", nameof(PlayerSpawnManager));
            }
        }

        /// <summary>
        /// The subscriptions made here are undone in OnDestroy.
        /// </summary>
        private void Start()
        {
            SubscribeToEvents();
            SubscribeToMapReady();
        }
        
        private void OnDestroy()
        {
            UnsubscribeFromEvents();
            
            if (mapReadyGate != null && subscribedToMapReady)
            {
                mapReadyGate.OnReady -= OnMapReady;
                subscribedToMapReady = false;
            }
        }
        
        /// <summary>
        /// Подписка на события
        /// </summary>
        private void SubscribeToEvents()
        {
            eventBus?.Subscribe<PlayerLeftEvent>(OnPlayerLeft);
        }
        
        /// <summary>
        /// Отписка от событий
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            eventBus?.Unsubscribe<PlayerLeftEvent>(OnPlayerLeft);
        }
        
        /// <summary>
        /// Подписаться на сигнал готовности карты. Отложить включение контроллеров
        /// до этого момента, чтобы гравитация/движение не запускались пока позиция нефинальна.
        /// </summary>
        private void SubscribeToMapReady()
        {
            // A null gate leaves the flag false, so OnDestroy skips the unsubscribe.
            if (mapReadyGate == null || subscribedToMapReady)
            {
                return;
            }

            mapReadyGate.OnReady += OnMapReady;
            subscribedToMapReady = true;
        }

        /// <summary>
        /// Карта готова — разрешаем контроллерам игроков работать
        /// (для локального игрока — PlayerController, для удалённых — RemotePlayerController).
        /// </summary>
        private void OnMapReady()
        {
            // Re-applies the ready state to every recorded player, enabling the controllers of
            // players that were spawned while the map was not ready. An entry whose object has
            // been destroyed compares equal to null and is skipped.
            foreach (KeyValuePair<string, GameObject> kvp in spawnedPlayers)
            {
                if (kvp.Value == null)
                {
                    continue;
                }

                // An id with no local/remote flag is left untouched, because the right controller
                // cannot be chosen for it.
                if (!playerIsLocal.TryGetValue(kvp.Key, out bool isLocal))
                {
                    continue;
                }

                ApplyControllerState(kvp.Value, isLocal, mapReady: true);
            }
        }

        /// <summary>
        /// Включить нужный контроллер игроку: для локального — PlayerController,
        /// для удалённого — RemotePlayerController.
        /// Если mapReady = false — отключает оба контроллера (игрок будет спавниться
        /// визуально, но без ввода до разрешения OnMapReady).
        /// </summary>
        private void ApplyControllerState(GameObject playerObject, bool isLocalPlayer, bool mapReady)
        {
            PlayerController localController = playerObject.GetComponent<PlayerController>();
            RemotePlayerController remoteController = playerObject.GetComponent<RemotePlayerController>();

            // Before the map is ready, both controllers are switched off whatever isLocalPlayer
            // is, so neither runs.
            if (!mapReady)
            {
                if (localController != null)
                {
                    localController.enabled = false;
                }

                if (remoteController != null)
                {
                    remoteController.enabled = false;
                }

                return;
            }

            // When ready, exactly one of the present controllers is enabled. For example, a remote
            // player that has both components gets PlayerController disabled and
            // RemotePlayerController enabled. A missing component is skipped.
            if (isLocalPlayer)
            {
                if (localController != null)
                {
                    localController.enabled = true;
                }

                if (remoteController != null)
                {
                    remoteController.enabled = false;
                }
            }
            else
            {
                if (localController != null)
                {
                    localController.enabled = false;
                }

                if (remoteController != null)
                {
                    remoteController.enabled = true;
                }
            }
        }
        
        /// <summary>
        /// Обработка события отключения игрока
        /// </summary>
        private void OnPlayerLeft(PlayerLeftEvent evt)
        {
            Logger.Info($"Игрок покинул игру: {evt.PlayerId}", nameof(PlayerSpawnManager));
            
            // Деспавним отключившегося игрока
            if (IsLocalPlayer(evt.PlayerId)) return; // отключившийся локальный игрок

            // Reached only for non-local ids. The local player is handled by DespawnLocalPlayer,
            // which also publishes LocalPlayerDespawnedEvent.
            if (this.spawnedPlayers.ContainsKey(evt.PlayerId))
            {
                DespawnPlayer(evt.PlayerId);
            }
        }
        
        /// <summary>
        /// Спавн локального игрока
        /// </summary>
        public void SpawnLocalPlayerAt(Vector2 spawnPosition)
        {
            // The key is the matchmaking service's local id, or "local_player" when that service
            // or its id is null.
            string playerId = GetLocalPlayerId();

            if (spawnedPlayers.ContainsKey(playerId))
            {
                Logger.Warning("Локальный игрок уже заспавнен", nameof(PlayerSpawnManager));
                return;
            }

            GameObject playerObject = SpawnPlayer(playerId, spawnPosition, isLocalPlayer: true);
            // Nothing is published when instantiation returned null, for example when no prefab is
            // assigned. The event carries the new object's transform.
            if (playerObject != null)
            {
                eventBus?.Publish(new PlayerSpawnedEvent
                {
                    PlayerId = playerId,
                    Position = spawnPosition,
                    IsLocalPlayer = true,
                    PlayerTransform = playerObject.transform
                });
                Logger.Info($"Локальный игрок заспавнен в позиции: {spawnPosition}",
                    nameof(PlayerSpawnManager));
            }
        }
        
        /// <summary>
        /// Спавн удалённого игрока
        /// </summary>
        public void SpawnRemotePlayer(string playerId, Vector2 position)
        {
            // A duplicate request for a known id logs a warning and leaves the existing object
            // unchanged.
            if (spawnedPlayers.ContainsKey(playerId))
            {
                Logger.Warning($"Игрок {playerId} уже заспавнен", nameof(PlayerSpawnManager));
                return;
            }
            
            GameObject playerObject = SpawnPlayer(playerId, position, isLocalPlayer: false);
            if (playerObject != null)
            {
                eventBus?.Publish(new PlayerSpawnedEvent
                {
                    PlayerId = playerId,
                    Position = position,
                    IsLocalPlayer = false,
                    PlayerTransform = playerObject.transform
                });
                Logger.Info($"Удаленный игрок {playerId} заспавнен в позиции: {position}", 
                    nameof(PlayerSpawnManager));
            }
        }
        
        /// <summary>
        /// Инстанцирует префаб игрока (Instantiate), назначает родителя в иерархии,
        /// выполняет Reflex DI-инжект. Возвращает null если playerPrefab не назначен.
        /// </summary>
        private GameObject InstantiatePlayer(string playerId, Vector2 position)
        {
            if (playerPrefab == null)
            {
                Logger.Error("PlayerPrefab не назначен", nameof(PlayerSpawnManager));
                return null;
            }

            // The Vector2 converts to a Vector3 with z = 0, and the object is spawned with no
            // rotation.
            GameObject playerObject = Instantiate(playerPrefab, position, Quaternion.identity);

            if (playersContainer != null)
            {
                // SetParent keeps the world position by default, so the spawn position is
                // preserved after parenting.
                playerObject.transform.SetParent(playersContainer);
            }

            // Инжектируем зависимости
            if (container != null)
            {
                GameObjectInjector.InjectObject(playerObject, container);
            }
            else
            {
                Logger.Warning("DI контейнер недоступен, зависимости не инжектированы",
                    nameof(PlayerSpawnManager));
            }

            return playerObject;
        }

        /// <summary>
        /// Полный спавн игрока: инстанциирование префаба, настройка слоя/тегов, регистрация.
        /// </summary>
        private GameObject SpawnPlayer(string playerId, Vector2 position, bool isLocalPlayer)
        {
            GameObject playerObject = InstantiatePlayer(playerId, position);
            if (playerObject == null)
            {
                return null;
            }

            // Fetched once and used in both branches. A prefab without Rigidbody2D keeps its own
            // physics settings.
            Rigidbody2D rb = playerObject.GetComponent<Rigidbody2D>();
            
            if (isLocalPlayer)
            {
                // Настраиваем локального игрока
                playerObject.name = $"LocalPlayer_{playerId}";
                // Assigning a tag that is not defined throws UnityException; catching it lets the
                // spawn continue untagged.
                try { playerObject.tag = "Player"; }
                catch (UnityEngine.UnityException) { Logger.Warning("Tag 'Player' не определён в TagManager", nameof(PlayerSpawnManager)); }
                playerObject.layer = LayerMask.NameToLayer("LocalPlayer");
                
                // Устанавливаем Rigidbody в режим управления локальным игроком
                if (rb != null)
                {
                    // A Dynamic body is moved by the physics simulation, including forces and
                    // gravity.
                    rb.bodyType = RigidbodyType2D.Dynamic;
                }
            }
            else
            {
                // Настраиваем удаленного игрока
                playerObject.name = $"RemotePlayer_{playerId}";
                playerObject.layer = LayerMask.NameToLayer("RemotePlayer");
                
                // Устанавливаем Rigidbody в кинематический режим
                if (rb != null)
                {
                    // A Kinematic body is not moved by forces or gravity, so a remote player's
                    // position changes only through code.
                    rb.bodyType = RigidbodyType2D.Kinematic;
                }
            }
            
            // Решаем какой контроллер включить сразу на спавне: если карта уже готова,
            // контроллер работает с первого кадра, иначе - отключён до OnMapReady.
            bool mapReady = mapReadyGate == null || mapReadyGate.IsReady;
            // mapReady is true when there is no gate or the gate reports ready. For example, a
            // remote player spawned before the gate fires gets both controllers off until
            // OnMapReady runs.
            ApplyControllerState(playerObject, isLocalPlayer, mapReady);

            // Both dictionaries are written together, so OnMapReady finds a local/remote flag for
            // every recorded object.
            spawnedPlayers[playerId] = playerObject;
            playerIsLocal[playerId] = isLocalPlayer;

            return playerObject;
        }
        /// <summary>
        /// Деспавн игрока
        /// </summary>
        public void DespawnPlayer(string playerId)
        {
            // TryGetValue makes an unknown id a no-op. Destroy takes effect at the end of the
            // frame, but the entries are removed right away, so lookups stop returning the object
            // at once.
            if (spawnedPlayers.TryGetValue(playerId, out var playerObject))
            {
                Destroy(playerObject);
                spawnedPlayers.Remove(playerId);
                playerIsLocal.Remove(playerId);

                Logger.Info(
                    $"Игрок {playerId} деспавнен",
                    nameof(PlayerSpawnManager));
            }
        }
        
        /// <summary>
        /// Деспавн локального игрока
        /// </summary>
        public void DespawnLocalPlayer()
        {
            string playerId = GetLocalPlayerId();
            if (spawnedPlayers.ContainsKey(playerId))
            {
                Logger.Info("Деспавним локального игрока", nameof(PlayerSpawnManager));

                // Published before DespawnPlayer removes the entry.
                eventBus?.Publish(new LocalPlayerDespawnedEvent
                {
                    PlayerId = playerId
                 });
                
                DespawnPlayer(playerId);
            }
        }
        
        /// <summary>
        /// Проверка, является ли игрок локальным
        /// </summary>
        private bool IsLocalPlayer(string playerId)
        {
            // Requires an active match. The comparison uses the same id, including the
            // "local_player" fallback, that the spawn methods use as their key.
            return networkingManager != null && 
                   networkingManager.CurrentMatchId != null && 
                   playerId == GetLocalPlayerId();
        }
        
        /// <summary>
        /// Получение ID локального игрока
        /// </summary>
        private string GetLocalPlayerId()
        {
            // Получаем ID локального игрока из MatchmakingService
            return matchmakingService?.GetLocalPlayerId() ?? "local_player";
        }
        
        /// <summary>
        /// Получение словаря всех заспавненных игроков
        /// </summary>
        public Dictionary<string, GameObject> GetSpawnedPlayers()
        {
            // Returns a copy: adding or removing entries in it does not change the manager's map,
            // but the GameObjects themselves are shared.
            return new Dictionary<string, GameObject>(spawnedPlayers);
        }
        
        /// <summary>
        /// Получение игрока по ID
        /// </summary>
        public GameObject GetPlayerById(string playerId)
        {
            // Returns null for an id that has not been recorded.
            spawnedPlayers.TryGetValue(playerId, out var player);
            return player;
        }
        
        /// <summary>
        /// Получение всех ID заспавненных игроков
        /// </summary>
        public List<string> GetAllSpawnedPlayerIds()
        {
            // A snapshot of the ids, taken at the time of the call.
            return new List<string>(spawnedPlayers.Keys);
        }
    }
}
