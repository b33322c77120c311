using Common.Logging;
using Events;
using Interfaces;
using Reflex.Attributes;
using UnityEngine;
using Logger = Common.Logging.Logger;

namespace SceneBootLoaders
{
    /// <summary>
    /// Boot-загрузчик оффлайн-рейда: грузит локальную карту через IMapLoaderService,
    /// находит "spawn_player" внутри карты и телепортирует к нему локального игрока.
    /// Multiplayer/векторы соперников не задействуются — только карта и спавн игрока.
    /// </summary>
    public class RaidOfflineBootLoader : MonoBehaviour
    {
        /// <summary>
        /// Unlike the online loader, an empty slug here opens the gate and returns without a
        /// loading screen or a spawn.
        /// </summary>
        private const string TAG = "RaidOfflineBootLoader";

        [Inject] private IMapLoaderService mapLoaderService;
        [Inject] private IMapReadyGate mapReadyGate;
        [Inject] private IEventBus eventBus;
        [Inject] private IMapStreamingHandler streamingHandler;

        [SerializeField] private Network.PlayerSpawnManager playerSpawnManager;

        void Awake()
        {
            // The gate is reset in Awake so that it is closed before any Start in the scene can
            // spawn objects and find it still open from a previous raid.
            mapReadyGate?.Reset();
        }

        async void Start()
        {
            Logger.Info("=== Запуск оффлайн-рейда ===", TAG);

            var slug = Services.RaidSessionContext.LocationSlug;
            if (string.IsNullOrEmpty(slug))
            {
                Logger.Error("RaidSessionContext.LocationSlug пуст — не знаем что грузить", TAG);
                // The gate is opened even on failure so that nothing waiting on it hangs.
                mapReadyGate?.MarkReady();
                return;
            }

            // Loading screen сразу — пока грузим AB и готовим спавн.
            var loadingHandle = await Ui.LoadingScreen.LoadingScreenHandle.ShowAsync(
                title:    "Рейд",
                subtitle: slug,
                status:   "Загрузка карты...");

            try
            {
                GameObject mapObject = null;
                if (mapLoaderService != null && mapLoaderService.IsMapAvailable(slug))
                {
                    Logger.Info($"Грузим AB карту '{slug}'", TAG);
                    mapObject = await mapLoaderService.LoadMapAsync(slug, progress => loadingHandle.Controller.SetProgress(progress));

                    if (mapObject == null)
                    {
                        Logger.Warning($"AB карты '{slug}' не загрузилась — сцена будет без визуала карты", TAG);
                    }
                }
                else
                {
                    Logger.Warning($"Карта '{slug}' не доступна в каталоге — продолжаем без AB", TAG);
                }

                if (mapObject != null)
                {
                    eventBus?.Publish(new MapLoadedEvent
                    {
                        MapRoot      = mapObject,
                        LocationSlug = slug,
                        LocationType = Models.GameLocationType.RaidOffline
                    });

                    loadingHandle.Controller.SetStatus("Подготовка тайлов...");
                    await Maps.MapReadinessChecker.WaitUntilRenderedAsync(mapObject);
                }

                loadingHandle.Controller.SetProgress(1f);
                loadingHandle.Controller.SetStatus("Готово");

                // Спавн: ищем spawn-якорь в карте, fallback — (0, 0).
                // Используем Maps.MapObjectFinder.FindRandomSpawnPoint — он среди
                // всех child с "spawn_player" в имени рандомно выбирает один,
                // чтобы игроки не спавнились в одной точке.
                var spawnPosition = Vector2.zero;
                // With no map or no spawn anchor, the player spawns at the origin (0, 0).
                if (mapObject != null)
                {
                    var spawnAnchor = Maps.MapObjectFinder.FindRandomSpawnPoint(mapObject);
                    if (spawnAnchor != null)
                    {
                        spawnPosition = (Vector2)spawnAnchor.position;
                        Logger.Info($"Spawn point из карты: {spawnAnchor.name} @ {spawnPosition}", TAG);
                    }
                    else
                    {
                        Logger.Debug("В карте нет 'spawn_player' / 'spawn_player_*' — спавн в (0,0)", TAG);
                    }
                }

                // Сигнализируем готовность ДО спавна — иначе GORegistry.RegisterObject (в
                // PlayerSpawnManager) запульсит MapLoader → он проверит тайлы карты → оверлей
                // onError/timeout 30с. Порядок: AB загружен → MarkReady → spawn.
                mapReadyGate?.MarkReady();

                // Находим PlayerSpawnManager (если не задан в инспекторе) и спавним.
                if (playerSpawnManager == null)
                {
                    // Used only as a fallback when the inspector field is empty. It takes the
                    // first manager found.
                    playerSpawnManager = FindObjectOfType<Network.PlayerSpawnManager>();
                }

                if (playerSpawnManager != null)
                {
                    playerSpawnManager.SpawnLocalPlayerAt(spawnPosition);
                    Logger.Info($"Локальный игрок заспавнен в {spawnPosition}", TAG);
                }
                else
                {
                    Logger.Error("PlayerSpawnManager не найден на сцене RaidOffline", TAG);
                }
            }
            finally
            {
                await loadingHandle.HideAsync();
            }

            Logger.Info("=== Оффлайн-рейд готов ===", TAG);
        }
    }
}
