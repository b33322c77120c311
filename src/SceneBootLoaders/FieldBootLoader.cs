/*
 * Sets up the multiplayer side of a Unity scene. On Start it marks the map as ready, initializes
 * networking and joins a match unless one is already active. When the object is destroyed or the
 * app quits, it leaves any active match; on quit it also disposes the Nakama service if that
 * service implements IDisposable. Errors in the async paths are caught and logged under TAG rather
 * than rethrown.
 */
using UnityEngine;
using Reflex.Attributes;
using Interfaces;
using Common.Logging;
using Logger = Common.Logging.Logger;

namespace SceneBootLoaders
{
    /// <summary>
    /// Загрузчик для сцены Field с автоматическим покиданием матча при выходе из приложения
    /// </summary>
    public class FieldBootLoader : MonoBehaviour
    {
        private const string TAG = "FieldBootLoader";
        
        /// <summary>
        /// Reflex fills these fields. The methods below treat each one as possibly null before
        /// using it.
        /// </summary>
        [Inject] private INakamaService nakamaService;
        [Inject] private INetworkingManager networkingManager;
        [Inject] private IMatchmakingService matchmakingService;
        [Inject] private IMapReadyGate mapReadyGate;
        
        private void Start()
        {
            // The scene's built-in map is there from the start, so the players' controllers may run.
            mapReadyGate?.MarkReady();
            // InitializeMultiplayer is async void, so Start returns at its first await and the map
            // is already marked ready by then.
            InitializeMultiplayer();
        }
        
        /// <summary>
        /// Unity does not await an async void handler, so the disposal below runs only after the
        /// leave request completes.
        /// </summary>
        private async void OnApplicationQuit()
        {
            Logger.Info("Приложение завершается, покидаем матч...", TAG);
            
            await LeaveMatchIfNeeded();
            
            try
            {
                if (nakamaService is System.IDisposable disposableService)
                {
                    disposableService.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error($"Ошибка при освобождении NakamaService: {ex.Message}", TAG);
            }
        }
        
        /// <summary>
        /// Unity also destroys objects on quit, so both handlers may reach LeaveMatchIfNeeded.
        /// </summary>
        private async void OnDestroy()
        {
            Logger.Info("FieldBootLoader уничтожается, покидаем матч...", TAG);
            await LeaveMatchIfNeeded();
        }
        
        private async System.Threading.Tasks.Task LeaveMatchIfNeeded()
        {
            try
            {
                // A missing service or no active match makes this a no-op.
                if (matchmakingService != null && matchmakingService.IsInMatch())
                {
                    await matchmakingService.LeaveMatchAsync();
                    Logger.Info("Успешно покинули матч", TAG);
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error($"Ошибка при покидании матча: {ex.Message}", TAG);
            }
        }
        
        private async void InitializeMultiplayer()
        {
            try
            {
                Logger.Info("=== Инициализация мультиплеера ===", TAG);
                
                // Проверяем, что сервисы инжектированы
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
                
                // Инициализируем NetworkingManager
                bool netInitSuccess = await networkingManager.InitializeAsync();
                // A false result stops before any match join is attempted.
                if (!netInitSuccess)
                {
                    Logger.Error("Ошибка инициализации NetworkingManager", TAG);
                    return;
                }
                
                // Проверяем, не находимся ли мы уже в матче
                if (!matchmakingService.IsInMatch())
                {
                    // Присоединяемся к матчу
                    bool joinSuccess = await matchmakingService.JoinMatchAsync(null, null);
                    // A failed join is only logged; execution still reaches the completion log
                    // below.
                    if (joinSuccess)
                    {
                        Logger.Info("Успешно присоединились к матчу", TAG);
                    }
                    else
                    {
                        Logger.Error("Ошибка присоединения к матчу", TAG);
                    }
                }
                else
                {
                    // The match state from before this scene loaded is kept, and no second join
                    // request is sent.
                    Logger.Info("Уже в матче, пропускаем JoinMatchAsync", TAG);
                }
                
                Logger.Info("=== Инициализация мультиплеера завершена ===", TAG);
            }
            catch (System.Exception ex)
            {
                // Without this catch, an exception from either await would escape the async void
                // method unobserved.
                Logger.Error($"Исключение при инициализации мультиплеера: {ex.Message}", TAG);
            }
        }
    }
}
