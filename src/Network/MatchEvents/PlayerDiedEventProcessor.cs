/*
 * Handles a player-death event by logging the user id that died. No config service is passed, so
 * the payload is always decoded as JSON.
 */
using UnityEngine;

namespace Network.MatchEvents
{

	/// <summary>
	/// Процессор события смерти игрока
	/// </summary>
	public class PlayerDiedEventProcessor : BaseMatchEventProcessor<PlayerDiedData>
	{
		public PlayerDiedEventProcessor(
			Interfaces.INakamaService nakamaService,
			Interfaces.IPlayerSpawnManagerProvider playerSpawnManagerProvider)
			: base(nakamaService, playerSpawnManagerProvider)
		{
		}

		protected override void ProcessEvent(PlayerDiedData eventData)
		{
			Debug.Log($"[PlayerDiedEventProcessor] Игрок {eventData.user_id} умер");
		}
	}
}
