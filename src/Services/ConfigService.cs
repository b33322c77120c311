/*
 * Holds five typed configuration objects parsed from JSON text that the caller has already
 * obtained. Each Load method rejects null or empty text and deserializes with Newtonsoft.Json into
 * its own property. It then recomputes IsConfigLoaded, which becomes true only once all five
 * properties are non-null, so the five loads can come in any order. Failures are caught and
 * logged, not thrown to the caller. Loading AppConfig also initializes the binary network protocol
 * when that config carries a section for it.
 */
using Common.Logging;
using Configs;
using Interfaces;
using Network.Binary;
using Newtonsoft.Json;

namespace Services
{
    /// <summary>
    ///     Сервис загрузки JSON-конфигов (статических данных игры).
    ///     Этот сервис только парсит уже загруженный
    ///     JSON и раздаёт типизированные конфиги.
    ///     MapsConfig здесь: контракт — статические данные (как PlayerConfig),
    ///     карты сами тяжёлые и грузятся bundles, а не из конфига.
    /// </summary>
    public class ConfigService : IConfigService
    {
        public GameConfig GameConfig { get; private set; }
        public EnemyConfig EnemyConfig { get; private set; }
        public AppConfig AppConfig { get; private set; }
        public PlayerConfig PlayerConfig { get; private set; }
        public MapsConfig MapsConfig { get; private set; }
        /// <summary>
        /// True only when all five configs are non-null. For example, after the Game, App, Enemy
        /// and Player loads it stays false until MapsConfig is set. It is recomputed after every
        /// assignment, so reloading a config with the JSON text null sets that property to null and
        /// turns the flag back to false.
        /// </summary>
        public bool IsConfigLoaded { get; private set; }


        public void LoadGameConfig(string jsonConfig)
        {
            try
            {
                // Empty input returns before assignment, so the previous GameConfig and the flag
                // stay as they were. The same holds when DeserializeObject throws, since the
                // property is assigned only after it returns.
                if (string.IsNullOrEmpty(jsonConfig))
                {
                    Logger.Error("GameConfig JSON пустой", "ConfigService");
                    return;
                }

                GameConfig = JsonConvert.DeserializeObject<GameConfig>(jsonConfig);
                UpdateConfigLoadedStatus();
                Logger.Info(
                    $"GameConfig загружен успешно. SomeBoolValue: {GameConfig.SomeBoolValue}, SomeIntValue: {GameConfig.SomeIntValue}",
                    "ConfigService");
            }
            catch (System.Exception ex)
            {
                Logger.Error($"Ошибка десериализации GameConfig: {ex.Message}", "ConfigService");
            }
        }

        public void LoadAppConfig(string jsonConfig)
        {
            try
            {
                if (string.IsNullOrEmpty(jsonConfig))
                {
                    Logger.Error("AppConfig JSON пустой", "ConfigService");
                    return;
                }

                AppConfig = JsonConvert.DeserializeObject<AppConfig>(jsonConfig);
                UpdateConfigLoadedStatus();

                // Инициализируем бинарный протокол если он настроен
                if (AppConfig.BinaryProtocol != null)
                {
                    // Runs after AppConfig is stored and the flag recomputed. If initialization
                    // throws, the catch logs it as a deserialization error, but AppConfig stays
                    // set.
                    BinaryProtocol.Initialize(AppConfig.BinaryProtocol);
                }

                Logger.Info(
                    $"AppConfig загружен успешно. CameraZoomSpeed: {AppConfig.CameraZoomSpeed}, Binary Protocol: {AppConfig.BinaryProtocol?.version ?? "none"}",
                    "ConfigService");
            }
            catch (System.Exception ex)
            {
                Logger.Error($"Ошибка десериализации AppConfig: {ex.Message}", "ConfigService");
            }
        }

        public void LoadEnemyConfig(string jsonConfig)
        {
            try
            {
                if (string.IsNullOrEmpty(jsonConfig))
                {
                    Logger.Error("EnemyConfig JSON пустой", "ConfigService");
                    return;
                }

                EnemyConfig = JsonConvert.DeserializeObject<EnemyConfig>(jsonConfig);
                UpdateConfigLoadedStatus();
                Logger.Info(
                    $"EnemyConfig загружен успешно. EnemyHumanWalkingSpeed: {EnemyConfig.EnemyHumanWalkingSpeed}",
                    "ConfigService");
            }
            catch (System.Exception ex)
            {
                Logger.Error($"Ошибка десериализации EnemyConfig: {ex.Message}", "ConfigService");
            }
        }

        public void LoadPlayerConfig(string jsonConfig)
        {
            try
            {
                if (string.IsNullOrEmpty(jsonConfig))
                {
                    Logger.Error("PlayerConfig JSON пустой", "ConfigService");
                    return;
                }

                PlayerConfig = JsonConvert.DeserializeObject<PlayerConfig>(jsonConfig);
                // A null result, as from the JSON text null, is logged but still stored, and the
                // flag is recomputed with it.
                if (PlayerConfig == null)
                {
                    Logger.Error("PlayerConfig == null после десериализации", "ConfigService");
                }

                UpdateConfigLoadedStatus();
                Logger.Info(
                    $"PlayerConfig загружен успешно. PlayerWalkingSpeed: {PlayerConfig.PlayerWalkingSpeed}",
                    "ConfigService");
            }
            catch (System.Exception ex)
            {
                Logger.Error($"Ошибка десериализации PlayerConfig: {ex.Message}", "ConfigService");
            }
        }

        public void LoadMapsConfig(string jsonConfig)
        {
            try
            {
                if (string.IsNullOrEmpty(jsonConfig))
                {
                    Logger.Error("MapsConfig JSON пустой", "ConfigService");
                    return;
                }

                MapsConfig = JsonConvert.DeserializeObject<MapsConfig>(jsonConfig);

                if (MapsConfig == null)
                {
                    Logger.Error("MapsConfig == null после десериализации", "ConfigService");
                }

                UpdateConfigLoadedStatus();
                // The success message is written only when the parsed config and its Maps list
                // both exist, since it reports the map count.
                if (MapsConfig is {Maps: not null})
                    Logger.Info($"MapsConfig загружен успешно. Количество карт: {MapsConfig.Maps.Count}",
                        "ConfigService");
            }
            catch (System.Exception ex)
            {
                Logger.Error($"Ошибка десериализации MapsConfig: {ex.Message}", "ConfigService");
            }
        }

        /// <summary>
        /// Called by each Load method after its assignment rather than evaluated on read, so
        /// IsConfigLoaded is a stored snapshot of the five properties.
        /// </summary>
        private void UpdateConfigLoadedStatus()
        {
            IsConfigLoaded = GameConfig != null && AppConfig != null && EnemyConfig != null &&
                             PlayerConfig != null && MapsConfig != null;
        }
    }
}
