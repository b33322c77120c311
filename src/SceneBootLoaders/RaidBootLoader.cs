/*
 * Boots the online raid scene. Awake resets the map-ready gate. Start shows a loading screen,
 * loads the map for the session's location slug, publishes MapLoadedEvent, and waits until the map
 * has rendered. It then marks the gate ready, hides the loading screen and only after that sets up
 * networking and the match. The map must load before multiplayer setup. Quitting or destroying the
 * object leaves the match if one is active, and quitting also disposes the Nakama service when it
 * is disposable.
 */
using System.Threading.Tasks;
using Common.Logging;
using Interfaces;
using Reflex.Attributes;
using UnityEngine;
using Logger = Common.Logging.Logger;

namespace SceneBootLoaders
{
    public class RaidBootLoader : MonoBehaviour
    {
        /// <summary>
        /// Tag used for every log line from this loader.
        /// </summary>
        private const string TAG = "RaidBootLoader";

        [Inject] private INakamaService nakamaService;
        [Inject] private INetworkingManager networkingManager;
        [Inject] private IMatchmakingService matchmakingService;
        [Inject] private IMapLoaderService mapLoaderService;
        [Inject] private IMapReadyGate mapReadyGate;
        [Inject] private Events.IEventBus eventBus;
        [Inject] private Interfaces.IMapStreamingHandler streamingHandler;

        /// <summary>
        /// The gate is reset in Awake, before Start can mark it ready, so it begins each scene
        /// unready. If no gate is injected, this is skipped.
        /// </summary>
        void Awake()
        {
            mapReadyGate?.Reset();
        }

        /// <summary>
        /// Start is async void, so Unity does not wait for it. The loading and setup run over later
        /// frames.
        /// </summary>
        async void Start()
        {
            var loadingHandle = await Ui.LoadingScreen.LoadingScreenHandle.ShowAsync(
                title:    "Рейд",
                subtitle: Services.RaidSessionContext.LocationSlug,
                status:   "Загрузка карты...");

            try
            {
                // КРИТИЧЕСКИЙ порядок для онлайн-рейда: загружаем то же AB что и офлайн-рейд,
                // ПЕРЕД InitializeMultiplayer. Спавн сетевого игрока идёт в GORegistry.RegisterObject
                // — тот же RegisterObject делает MapLoaderService.LoadMapAsync. Если AB не загружено
                // к этому моменту, свежезарегистрированный игрок попадает в начало очереди, и MapLoader
                // проверяет тайлы уже на нём — WaitUntilState(Ready) стартует со state=Spawning,
                // проверка идёт 2мин таймаут. Загрузка AB сначала помещает его в конец очереди —
                // к моменту когда его проверяют, он уже Ready.
                var mapObject = await LoadMapAndPublishAsync(loadingHandle);
                // mapObject is null when the slug is empty, the map is unavailable or the load
                // failed. The render wait is then skipped, but the gate is still marked ready and
                // multiplayer still starts.
                if (mapObject != null)
                {
                    loadingHandle.Controller.SetStatus("Подготовка тайлов...");
                    await Maps.MapReadinessChecker.WaitUntilRenderedAsync(mapObject);
                }

                loadingHandle.Controller.SetStatus("Готово");
                loadingHandle.Controller.SetProgress(1f);
                // If anything above throws, finally still hides the loading screen. MarkReady and
                // InitializeMultiplayer are then skipped, and the exception leaves Start.
                mapReadyGate?.MarkReady();
            }
            finally
            {
                // Runs on both the normal and the exception path, so the loading screen is always
                // hidden.
                await loadingHandle.HideAsync();
            }

            // Not awaited, because it is async void. Start ends while networking setup continues.
            InitializeMultiplayer();
        }

        /// <summary>
        /// Загружает AB карты по LocationSlug (тот же путь что у RaidOfflineBootLoader) —
        /// каталог → IAssetLoader.LoadCatalog → SceneManager.LoadScene(mapSceneName).
        /// Локальный спавн делается в LocalPlayerController/PlayerSpawnManager, поэтому
        /// здесь только загрузка AB.
        /// </summary>
        private async Task<GameObject> LoadMapAndPublishAsync(Ui.LoadingScreen.LoadingScreenHandle handle)
        {
            // The slug comes from the static RaidSessionContext, which must be set before this
            // scene loads.
            var slug = Services.RaidSessionContext.LocationSlug;
            if (string.IsNullOrEmpty(slug))
            {
                Logger.Warning("RaidSessionContext.LocationSlug пуст — карта рейда не будет загружена", TAG);
                return null;
            }

            // The null check short-circuits before IsMapAvailable is called.
            if (mapLoaderService == null || !mapLoaderService.IsMapAvailable(slug))
            {
                Logger.Warning($"Карта '{slug}' недоступна в каталоге — Raid-сцена без визуала", TAG);
                return null;
            }

            Logger.Info($"Грузим AB карту '{slug}' для онлайн-рейда", TAG);
            // Load progress is forwarded to the loading bar. Start later forces it to 1.
            var mapObject = await mapLoaderService.LoadMapAsync(slug,
                progress => handle.Controller.SetProgress(progress));

            if (mapObject == null)
            {
                Logger.Warning($"AB карты '{slug}' не загрузилась", TAG);
                return null;
            }

            // Published only for a map that loaded. With no event bus, nothing is published.
            eventBus?.Publish(new Events.MapLoadedEvent
            {
                MapRoot      = mapObject,
                LocationSlug = slug,
                LocationType = Models.GameLocationType.Raid
            });
            return mapObject;
        }

        /// <summary>
        /// Leaving is awaited before Dispose, so the socket is closed only after the leave request
        /// finishes or fails. A service that does not implement IDisposable is left alone.
        /// </summary>
        private async void OnApplicationQuit()
        {
            Logger.Info("Приложение завершается, покидаем матч...", TAG);
            await LeaveMatchIfNeeded();

            // Освобождаем ресурсы NakamaService (закрываем сокет)
            try
            {
                (nakamaService as System.IDisposable)?.Dispose();
            }
            catch (System.Exception e)
            {
                Logger.Error($"Ошибка при освобождении NakamaService: {e.Message}", TAG);
            }
        }

        /// <summary>
        /// Both OnApplicationQuit and OnDestroy may run at shutdown. The IsInMatch check lets the
        /// second call skip leaving once the first has completed.
        /// </summary>
        private async void OnDestroy()
        {
            Logger.Info("RaidBootLoader уничтожается, покидаем матч...", TAG);
            await LeaveMatchIfNeeded();
        }

        /// <summary>
        /// Errors are logged, not rethrown, so callers continue to their next step.
        /// </summary>
        private async Task LeaveMatchIfNeeded()
        {
            try
            {
                if (matchmakingService != null && matchmakingService.IsInMatch())
                {
                    await matchmakingService.LeaveMatchAsync();
                    Logger.Info("Успешно покинули матч", TAG);
                }
            }
            catch (System.Exception e)
            {
                Logger.Error($"Ошибка при покидании матча: {e.Message}", TAG);
            }
        }

        /// <summary>
        /// Stops at a missing service or a failed InitializeAsync. A failed join is only logged,
        /// and the closing log line is written either way.
        /// </summary>
        private async void InitializeMultiplayer()
        {
            try
            {
                Logger.Info("=== Инициализация мультиплеера ===", TAG);

                if (networkingManager == null)
                {
                    Logger.Error("NetworkingManager не инжектирован", TAG);
                    return;
                }
                if (matchmakingService == null)
                {
                    Logger.Error("MatchmakingService не инжектирован", TAG);
                    return;
                }

                // 1. Инициализация NetworkingManager (создает сетевые префабы)
                if (!await networkingManager.InitializeAsync())
                {
                    Logger.Error("Ошибка инициализации NetworkingManager", TAG);
                    return;
                }

                // 2. Присоединение к матчу (только если еще не в матче из HubSceneLoader)
                if (!matchmakingService.IsInMatch())
                {
                    // JoinMatchAsync вызовет JoinOrCreateMatchmakerTicketAsync
                    // который автоматически вызовет Connect() внутри
                    if (await matchmakingService.JoinMatchAsync())
                        Logger.Info("Успешно присоединились к матчу", TAG);
                    else
                        Logger.Error("Ошибка присоединения к матчу", TAG);
                }
                else
                {
                    // The match was joined earlier, so joining is skipped here.
                    Logger.Info("Уже в матче, пропускаем JoinMatchAsync", TAG);
                }

                Logger.Info("=== Инициализация мультиплеера завершена ===", TAG);
            }
            catch (System.Exception e)
            {
                Logger.Error($"Исключение при инициализации мультиплеера: {e.Message}", TAG);
            }
        }
    }
}
