/*
 * Applies a delta update of player positions. The base class's Process decodes the bytes, using
 * BinaryProtocol when the config enables the binary protocol and JSON otherwise, then hands the
 * result to ProcessEvent. Each entry with a non-empty id and a non-NaN position is routed by
 * comparing its id with the Nakama session user id: the local player goes to its PlayerController,
 * and any other id goes to a RemotePlayerController obtained, or first spawned, through
 * PlayerSyncHelper. The spawn manager is fetched once per event and shared by both paths.
 */
using Common.Logging;
using Interfaces;
using Network.Data;
using UnityEngine;
using Logger = Common.Logging.Logger;

namespace Network.MatchEvents
{
	/// <summary>
	/// Процессор события дельта-обновлений (Op=12)
	/// </summary>
	public class DeltaUpdateEventProcessor : BaseMatchEventProcessor<DeltaUpdateData>
	{
		private readonly PlayerSyncHelper playerSyncHelper;

		public DeltaUpdateEventProcessor(
			INakamaService nakamaService,
			IPlayerSpawnManagerProvider playerSpawnManagerProvider,
			IConfigService configService)
			: base(nakamaService, playerSpawnManagerProvider, configService)
		{
			// The helper receives the same provider, so it resolves the same spawn manager that
			// ProcessEvent fetches.
			playerSyncHelper = new PlayerSyncHelper(playerSpawnManagerProvider);
		}

		/// <summary>
		/// Called by the base Process only when UseBinaryProtocol is true, replacing the base JSON
		/// fallback.
		/// </summary>
		protected override DeltaUpdateData DeserializeBinary(byte[] data)
		{
			return Network.Binary.BinaryProtocol.ParseDeltaUpdate(data);
		}

		protected override void ProcessEvent(DeltaUpdateData eventData)
		{
			if (eventData == null || eventData.players == null)
			{
				Logger.Error("Получены невалидные данные:" + eventData.ToJson(), nameof(DeltaUpdateEventProcessor));
				return;
			}

			PlayerSpawnManager playerSpawnManager = PlayerSpawnManagerProvider?.Get();
			if (playerSpawnManager == null)
			{
				Logger.Warning("PlayerSpawnManager недоступен", nameof(DeltaUpdateEventProcessor));
				return;
			}

			foreach (PlayerPositionUpdate playerUpdate in eventData.players)
			{
				if (string.IsNullOrEmpty(playerUpdate.user_id))
				{
					Logger.Warning("user_id пустой, пропускаем", nameof(DeltaUpdateEventProcessor));
					continue;
				}

				// Only x and y are checked. An entry with NaN in either coordinate is skipped, and
				// the rest of the batch still applies.
				if (float.IsNaN(playerUpdate.position.x) || float.IsNaN(playerUpdate.position.y))
				{
					Logger.Error($"Невалидная позиция для {playerUpdate.user_id}: {playerUpdate.position}",
						nameof(DeltaUpdateEventProcessor));
					continue;
				}

				if (IsLocalPlayer(playerUpdate.user_id))
				{
					this.HandleLocalPlayer(playerUpdate, playerSpawnManager);
				}
				else
				{
					this.HandleRemotePlayer(playerUpdate, playerSpawnManager);
				}
			}

			if (ConfigService?.AppConfig?.EnableNetworkDebugLogs == true)
			{
				Logger.Debug($"Обработано {eventData.players.Length} обновлений", nameof(DeltaUpdateEventProcessor));
			}
		}

		private void HandleLocalPlayer(PlayerPositionUpdate playerUpdate, PlayerSpawnManager playerSpawnManager)
		{
			GameObject player = playerSpawnManager.GetPlayerById(playerUpdate.user_id);
			if (player == null)
			{
				Logger.Warning($"Локальный игрок {playerUpdate.user_id} не найден", nameof(DeltaUpdateEventProcessor));
				return;
			}

			Characters.Player.PlayerController playerController =
				player.GetComponent<Characters.Player.PlayerController>();
			if (playerController != null)
			{
				playerController.OnServerUpdate(playerUpdate);
			}
			else
			{
				Logger.Warning($"PlayerController не найден для локального игрока {playerUpdate.user_id}",
					nameof(DeltaUpdateEventProcessor));
			}
		}

		/// <summary>
		/// An id that has no object yet is spawned at the update's position before the update is
		/// applied. If the object exists but has no RemotePlayerController, its transform is set to
		/// the position directly instead.
		/// </summary>
		private void HandleRemotePlayer(PlayerPositionUpdate playerUpdate, PlayerSpawnManager playerSpawnManager)
		{
			Characters.Player.RemotePlayerController remoteController =
				playerSyncHelper.GetOrSpawnRemotePlayer(playerUpdate.user_id, playerUpdate.position);

			if (remoteController != null)
			{
				remoteController.OnPositionUpdate(playerUpdate);
			}
			else
			{
				GameObject player = playerSpawnManager.GetPlayerById(playerUpdate.user_id);
				if (player != null)
				{
					playerSyncHelper.UpdatePositionFallback(player, playerUpdate.position, playerUpdate.user_id);
				}
			}
		}
	}
}
