using Interfaces;
using Network.Data;

namespace Network.MatchEvents
{
    /// <summary>
    /// World snapshot (Op=23): the full list of players, in the delta update format. A local
    /// player not spawned yet is spawned at its position (as on PLAYER_JOINED); then every entry
    /// is handled like a delta update, which spawns unknown remote players and moves the rest.
    /// </summary>
    public class WorldSnapshotEventProcessor : DeltaUpdateEventProcessor
    {
        public WorldSnapshotEventProcessor(
            INakamaService nakamaService,
            IPlayerSpawnManagerProvider playerSpawnManagerProvider,
            IConfigService configService)
            : base(nakamaService, playerSpawnManagerProvider, configService)
        {
        }

        protected override void ProcessEvent(DeltaUpdateData eventData)
        {
            var playerSpawnManager = PlayerSpawnManagerProvider?.Get();
            if (playerSpawnManager != null && eventData?.players != null)
            {
                foreach (var player in eventData.players)
                {
                    if (IsLocalPlayer(player?.user_id) && playerSpawnManager.GetPlayerById(player.user_id) == null)
                        playerSpawnManager.SpawnLocalPlayerAt(player.position);
                }
            }

            base.ProcessEvent(eventData);
        }
    }
}
