/*
 * Runs the boot sequence of the main scene: the theme, then metaserver sign-in, then Nakama
 * sign-in with server configs, then a content check, and last the hub. Start finds the auth and
 * hub screens and hides them, then starts Initialize, which awaits each step in turn. The
 * metaserver step may show the auth screen and wait until it reports success. The hub is shown
 * only when InitNakama returns true. A missing theme, metaserver or map-loader service, or a
 * failure in those steps, is logged and skipped.
 */
using System.Threading.Tasks;
using Common.Logging;
using Interfaces;
using Reflex.Attributes;
using UnityEngine;
using Logger = Common.Logging.Logger;

namespace SceneBootLoaders
{
    public class MainBootLoader : MonoBehaviour
    {
        /// <summary>
        /// Passed as the tag to every Logger call, so each log line names this loader.
        /// </summary>
        private const string TAG = "MainBootLoader";

        /// <summary>
        /// These fields are filled by the Reflex injector. Services are null-checked before use;
        /// the Nakama, config and progress services are checked together in NakamaCheckInject.
        /// </summary>
        [Inject] private INakamaService nakamaService;
        [Inject] private IMetaserverService metaserverService;
        [Inject] private IConfigService configService;
        [Inject] private IPlayerProgressService playerProgressService;
        [Inject] private IMapLoaderService mapLoaderService;
        [Inject] private IThemeService themeService;

        // Экраны ищем через FindObjectOfType — на момент Start GORegistry=0,
        // RegisterInGORegistry вызовется только после полного Awake().
        private Ui.Auth.AuthScreenController  authScreen;
        private Ui.Hub.HubScreenController    hubScreen;

        void Start()
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep; // отключаем сон экрана
            // includeInactive: true lets disabled screen objects be found. Without it both fields
            // could stay null, which would skip sign-in and leave the hub unshown.
            authScreen = FindObjectOfType<Ui.Auth.AuthScreenController>(includeInactive: true);
            hubScreen  = FindObjectOfType<Ui.Hub.HubScreenController>(includeInactive: true);
            // Both screens start hidden. AuthenticateMetaserver and ShowHub turn them on only when
            // their step is reached.
            if (authScreen != null) authScreen.gameObject.SetActive(false);
            if (hubScreen  != null) hubScreen.gameObject.SetActive(false);
            // Initialize is async void, so Start returns at once and the boot continues over later
            // frames.
            Initialize();
        }

        /// <summary>
        /// The steps run in a fixed order. If InitNakama returns false, nothing after it runs and
        /// no screen is turned on from here.
        /// </summary>
        private async void Initialize()
        {
            await LoadTheme();              // тема: кеш-first → сервер → дефолт
            await AuthenticateMetaserver(); // метасервер: авторизация до Nakama
            // InitNakama returns false when a required service is missing or Nakama sign-in fails.
            // In that case the content check and the hub are skipped.
            if (await InitNakama())
            {
                await CheckContentUpdates(); // проверяем обновления контента (не критично)
                ShowHub();
            }
        }

        /// <summary>
        /// Returns at once when the service is missing, already signed in, or there is no auth
        /// screen. Otherwise it finishes only after OnAuthSuccess is raised. There is no timeout,
        /// so the boot waits as long as the user takes.
        /// </summary>
        private async Task AuthenticateMetaserver()
        {
            if (metaserverService == null)
            {
                Logger.Warning("MetaserverService не инжектирован, пропускаем", TAG);
                return;
            }

            // When a session already exists, no auth screen is shown and the boot spinner stays
            // visible until ShowHub.
            if (metaserverService.IsAuthenticated)
            {
                Logger.Debug($"Метасервер: уже авторизован (userId={metaserverService.UserId})", TAG);
                return;
            }

            // Without an auth screen the boot goes on to Nakama with no metaserver session.
            if (authScreen == null)
            {
                Logger.Warning("AuthScreen не назначен, пропускаем авторизацию", TAG);
                return;
            }

            Logger.Debug("Метасервер: токен отсутствует, показываем экран авторизации", TAG);

            // Скрываем boot-спиннер — включаем экран авторизации, ждём OnAuthSuccess
            Ui.Boot.SpinnerLoader.Hide();

            // Используем TaskCompletionSource как мост между event-ом и async/await
            var tcs = new System.Threading.Tasks.TaskCompletionSource<bool>();
            // TrySetResult is used instead of SetResult, so a second raise of OnAuthSuccess does
            // not throw on a source that has already completed.
            authScreen.OnAuthSuccess += () => tcs.TrySetResult(true);

            // The screen is turned on only after the handler is attached, so a success raised
            // during activation is not lost.
            authScreen.gameObject.SetActive(true);
            await tcs.Task;
            // AuthScreenController сам деактивирует себя на gameObject.SetActive(false)

            Logger.Info($"Метасервер: авторизация завершена (userId={metaserverService.UserId})", TAG);
        }

        /// <summary>
        /// Returns false on a missing service or a failed Nakama sign-in. Returns true once
        /// LoadConfig finishes, whether or not the configs loaded, because LoadConfig only logs its
        /// failures.
        /// </summary>
        private async Task<bool> InitNakama()
        {
            if (!NakamaCheckInject())
                return false;

            // Авторизуемся в Nakama после метасервера
            if (!await nakamaService.AuthenticateAsync())
            {
                Logger.Error("Ошибка авторизации Nakama", TAG);
                return false;
            }

            // Session is read only after AuthenticateAsync has returned true.
            Logger.Debug($"UserId: {nakamaService.Session.UserId} IsAuthenticated: {nakamaService.IsAuthenticated}", TAG);

            await LoadConfig();
            return true;
        }

        /// <summary>
        /// Checks the services that InitNakama and LoadConfig depend on. It stops at the first
        /// missing one, so only that one is logged.
        /// </summary>
        private bool NakamaCheckInject()
        {
            if (nakamaService == null)
            {
                Logger.Error("NakamaService не был инжектирован", TAG);
                return false;
            }

            if (configService == null)
            {
                Logger.Error("ConfigService не был инжектирован", TAG);
                return false;
            }

            if (playerProgressService == null)
            {
                Logger.Error("PlayerProgressService не был инжектирован", TAG);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Проверяет обновления контента (каталог карт).
        /// Если есть обновления — только сообщает о них, скачивание происходит при нажатии карты в хабе.
        /// </summary>
        private async Task CheckContentUpdates()
        {
            // A missing map loader only skips this check. The hub is still shown.
            if (mapLoaderService == null)
            {
                Logger.Warning("MapLoaderService не инжектирован, пропускаем проверку контента", TAG);
                return;
            }

            try
            {
                Logger.Debug("Проверяем обновления контента карт...", TAG);

                // Any exception here is caught below, so a content check failure never keeps the
                // hub from appearing.
                var hasUpdates = await mapLoaderService.CheckForUpdatesAsync();

                // There are three outcomes: updates exist, the loaded catalog is current, or no
                // catalog is loaded. None of them downloads anything here.
                if (hasUpdates)
                {
                    Logger.Info($"Доступны обновления карт (v{mapLoaderService.CatalogVersion})", TAG);
                    // Обновления скачаются при нажатии карты в hub
                }
                else if (mapLoaderService.IsCatalogLoaded)
                {
                    Logger.Debug($"Каталог карт актуален (v{mapLoaderService.CatalogVersion})", TAG);
                }
                else
                {
                    Logger.Debug("Каталог карт не доступен, используем встроенные карты", TAG);
                }
            }
            catch (System.Exception e)
            {
                Logger.Warning($"Ошибка проверки контента: {e.Message}. Используем встроенные карты", TAG);
            }
        }

        /// <summary>
        /// Hides the spinner even if AuthenticateMetaserver already did. When no auth screen was
        /// needed, the spinner is still up at this point.
        /// </summary>
        private void ShowHub()
        {
            Logger.Info("Показываем главное меню", TAG);
            // Прячем boot-спиннер перед тем как открыть hub — иначе оба экрана видны
            // одновременно (SpinnerLoader вешает панель на sortingOrder=9000).
            Ui.Boot.SpinnerLoader.Hide();
            if (hubScreen != null)
                hubScreen.gameObject.SetActive(true);
            else
                Logger.Warning("HubScreenController не найден на сцене", TAG);
        }

        /// <summary>
        /// Загружает UI тему с сервера (использует кэш при повторных запусках).
        /// При ошибке логирует и продолжает работу с локальными дефолтными ассетами.
        /// </summary>
        private async Task LoadTheme()
        {
            // A missing service, a false result or an exception only produces a warning, and the
            // boot goes on with local assets.
            if (themeService == null)
            {
                Logger.Warning("ThemeService не инжектирован, используем локальные ассеты", TAG);
                return;
            }

            try
            {
                Logger.Debug("Загружаем UI тему...", TAG);
                var success = await themeService.LoadThemeAsync();

                // CurrentTheme?.name keeps the log line from throwing if no theme object is set
                // despite success.
                if (success)
                    Logger.Info($"UI тема загружена: '{themeService.CurrentTheme?.name}'", TAG);
                else
                    Logger.Warning("UI тема не загружена, используем локальные ассеты", TAG);
            }
            catch (System.Exception e)
            {
                Logger.Warning($"Ошибка загрузки темы: {e.Message}. Используем локальные ассеты", TAG);
            }
        }

        /// <summary>
        /// Fetches five keys one after another and hands them to configService only after all five
        /// are non-empty. For example, if "enemy_config" comes back empty, the first two were
        /// fetched but none is loaded. Exceptions are logged, and InitNakama still returns true.
        /// </summary>
        private async Task LoadConfig()
        {
            try
            {
                // The JSON stored under "some_config" is later passed to LoadGameConfig.
                string someConfigJson = await nakamaService.GetConfigAsync("some_config");
                if (string.IsNullOrEmpty(someConfigJson))
                {
                    Logger.Error("Не удалось получить some_config конфиг с сервера", TAG);
                    return;
                }

                string appConfigJson = await nakamaService.GetConfigAsync("app_config");
                if (string.IsNullOrEmpty(appConfigJson))
                {
                    Logger.Error("Не удалось получить app_config конфиг с сервера", TAG);
                    return;
                }

                string enemyConfigJson = await nakamaService.GetConfigAsync("enemy_config");
                if (string.IsNullOrEmpty(enemyConfigJson))
                {
                    Logger.Error("Не удалось получить enemy_config конфиг с сервера", TAG);
                    return;
                }

                string playerConfigJson = await nakamaService.GetConfigAsync("player_config");
                if (string.IsNullOrEmpty(playerConfigJson))
                {
                    Logger.Error("Не удалось получить player_config конфиг с сервера", TAG);
                    return;
                }
                string mapsConfigJson = await nakamaService.GetConfigAsync("maps_config");
                if (string.IsNullOrEmpty(mapsConfigJson))
                {
                    Logger.Error("Не удалось получить maps_config конфиг с сервера", TAG);
                    return;
                }

                // Загружаем все конфиги в ConfigService.
                configService.LoadGameConfig(someConfigJson);
                configService.LoadAppConfig(appConfigJson);
                configService.LoadEnemyConfig(enemyConfigJson);
                configService.LoadPlayerConfig(playerConfigJson);
                configService.LoadMapsConfig(mapsConfigJson);

                // IsConfigLoaded is read only after all five loads. Its result is logged and
                // nothing else changes.
                if (configService.IsConfigLoaded)
                    Logger.Info("Все конфиги успешно загружены и готовы к использованию", TAG);
                else
                    Logger.Error("Ошибка загрузки одного или нескольких конфигов", TAG);
            }
            catch (System.Exception e)
            {
                Logger.Error($"Исключение при загрузке конфига: {e.Message}", TAG);
            }
        }
    }
}
