using Interfaces;
using Network.Data;

namespace Network.MatchEvents
{
	/// <summary>
	/// Процессор события снимка мира (Op=23): ещё не заспавненный локальный игрок появляется
	/// на своей позиции, затем все записи обрабатываются как дельта-обновление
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
