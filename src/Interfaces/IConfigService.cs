using Configs;

namespace Interfaces
{
    /// <summary>
    /// Parses the server's config JSON into typed configs.
    /// </summary>
    public interface IConfigService
    {
        GameConfig GameConfig { get; }
        AppConfig AppConfig { get; }
        PlayerConfig PlayerConfig { get; }
        MapsConfig MapsConfig { get; }

        /// <summary>True once all five configs are loaded.</summary>
        bool IsConfigLoaded { get; }

        void LoadGameConfig(string jsonConfig);
        void LoadAppConfig(string jsonConfig);
        void LoadEnemyConfig(string jsonConfig);
        void LoadPlayerConfig(string jsonConfig);
        void LoadMapsConfig(string jsonConfig);
    }
}
