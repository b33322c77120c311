/*
 * Handles the match-end event by logging the match id. No config service is passed, so the base
 * class always decodes the payload as JSON.
 */
using UnityEngine;


namespace Network.MatchEvents
{
	/// <summary>
	/// Процессор события окончания матча
	/// </summary>
	public class MatchEndedEventProcessor : BaseMatchEventProcessor<MatchEndedData> {
		public MatchEndedEventProcessor(
			Interfaces.INakamaService nakamaService,
			Interfaces.IPlayerSpawnManagerProvider playerSpawnManagerProvider)
			: base(nakamaService, playerSpawnManagerProvider)
		{
		}

		protected override void ProcessEvent(MatchEndedData eventData)
		{
			Debug.Log($"[MatchEndedEventProcessor] Матч завершился: {eventData.match_id}");
		}
	}
}
