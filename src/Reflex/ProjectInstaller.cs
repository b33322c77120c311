/*
 * Registers the application's services with the Reflex container as singletons, each bound to the
 * interface it is injected through. AddSingleton takes the implementation type first and the
 * contract type second. As a result, an [Inject] field of type INakamaService receives the one
 * shared NakamaService.
 */
using Reflex.Core;
using UnityEngine;
using Common.Logging;
using Events;
using Interfaces;
using Services;
using ILogger = Common.Logging.ILogger;

namespace Reflex
{
  public class ProjectInstaller: MonoBehaviour, IInstaller
  {
    public void InstallBindings(ContainerBuilder builder)
    {
      // ILogger here is the alias to Common.Logging.ILogger declared above.
      builder.AddSingleton(typeof(GameLogger), typeof(ILogger));
      builder.AddSingleton(typeof(NakamaService), typeof(INakamaService));
      builder.AddSingleton(typeof(ConfigService), typeof(IConfigService));
      builder.AddSingleton(typeof(PlayerProgressService), typeof(IPlayerProgressService));
      builder.AddSingleton(typeof(EventBus), typeof(IEventBus));
      builder.AddSingleton(typeof(NetworkingManager), typeof(INetworkingManager));
      builder.AddSingleton(typeof(MatchmakingService), typeof(IMatchmakingService));
      builder.AddSingleton(typeof(PlayerSpawnManagerProvider), typeof(IPlayerSpawnManagerProvider));
      // Qualified with its namespace because this file has no using for Network.
      builder.AddSingleton(typeof(Network.MatchEventHandler), typeof(IMatchEventHandler));

      builder.AddSingleton(typeof(MetaserverService), typeof(IMetaserverService));
      builder.AddSingleton(typeof(AssetBundleManager), typeof(IAssetBundleManager));
      builder.AddSingleton(typeof(MapLoaderService), typeof(IMapLoaderService));
      builder.AddSingleton(typeof(MapReadyGate), typeof(IMapReadyGate));
      builder.AddSingleton(typeof(MapStreamingHandler), typeof(IMapStreamingHandler));
      builder.AddSingleton(typeof(RaidLauncher), typeof(IRaidLauncher));

      builder.AddSingleton(typeof(ThemeService), typeof(IThemeService));
    }
  }
}
