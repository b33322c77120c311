/*
 * Removes a departing player's object through the spawn manager and logs the departure. The log is
 * written even when no spawn manager is available. DespawnPlayer does nothing for an id it never
 * recorded, so a repeated leave event has no further effect.
 */
using Common.Logging;
using Interfaces;
using UnityEngine;

namespace Network.MatchEvents
{
	/// <summary>
	/// Процессор события отключения игрока
	/// </summary>
	public class PlayerLeftEventProcessor : BaseMatchEventProcessor<Network.MatchEvents.PlayerLeftData>
	{
		public PlayerLeftEventProcessor(
			INakamaService nakamaService,
			IPlayerSpawnManagerProvider playerSpawnManagerProvider)
			: base(nakamaService, playerSpawnManagerProvider)
		{
		}

		protected override void ProcessEvent(PlayerLeftData eventData)
		{
			var playerSpawnManager = PlayerSpawnManagerProvider?.Get();
			
			if (playerSpawnManager != null)
			{
				playerSpawnManager.DespawnPlayer(eventData.user_id);
			}
			Debug.Log($"[PlayerLeftEventProcessor] Игрок {eventData.user_id} покинул матч");
		}
	}
}
