/*
 * Handles a player-attack event by logging only the attacker's user id. The payload is always
 * decoded as JSON because no config service is passed.
 */
using UnityEngine;

namespace Network.MatchEvents
{
	/// <summary>
	/// Процессор события атаки игрока
	/// </summary>
	public class PlayerAttackedEventProcessor : BaseMatchEventProcessor<PlayerAttackedData>
	{
		public PlayerAttackedEventProcessor(
			Interfaces.INakamaService nakamaService,
			Interfaces.IPlayerSpawnManagerProvider playerSpawnManagerProvider)
			: base(nakamaService, playerSpawnManagerProvider)
		{
		}

		protected override void ProcessEvent(PlayerAttackedData eventData)
		{
			Debug.Log($"[PlayerAttackedEventProcessor] Игрок {eventData.user_id} атаковал");
		}
	}
}
