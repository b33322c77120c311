/*
 * Spawns a player announced by the server. The local user is spawned at the given position only if
 * it has no object yet; any other id is spawned as a remote player. The join is then logged by
 * username, even when nothing new was spawned.
 */
using Common.Logging;
using Interfaces;
using UnityEngine;
using Logger = Common.Logging.Logger;

namespace Network.MatchEvents
{
	/// <summary>
	/// Процессор события присоединения игрока
	/// </summary>
	public class PlayerJoinedEventProcessor : BaseMatchEventProcessor<Network.MatchEvents.PlayerJoinedData>
	{
		public PlayerJoinedEventProcessor(
			INakamaService nakamaService,
			IPlayerSpawnManagerProvider playerSpawnManagerProvider)
			: base(nakamaService, playerSpawnManagerProvider)
		{
		}

		protected override void ProcessEvent(PlayerJoinedData eventData)
		{
			var playerSpawnManager = PlayerSpawnManagerProvider?.Get();
			if (playerSpawnManager == null)
			{
				Logger.Error("playerSpawnManager is null", nameof(PlayerJoinedEventProcessor));
				return;
			}


			if (IsLocalPlayer(eventData.user_id))
			{
				if (playerSpawnManager.GetPlayerById(eventData.user_id) == null)
				{
					playerSpawnManager.SpawnLocalPlayerAt(eventData.position);
				}
			}
			else
			{
				// SpawnRemotePlayer ignores ids it has already recorded, so a repeated join for a
				// remote player only logs a warning there.
				playerSpawnManager.SpawnRemotePlayer(eventData.user_id, eventData.position);
			}

			Logger.Info($"Игрок {eventData.username} присоединился к матчу",
				nameof(PlayerJoinedEventProcessor));
		}
	}
}
