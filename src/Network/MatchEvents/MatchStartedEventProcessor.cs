/*
 * Handles the match-start event by logging the match id. No config service is passed, so the base
 * class always decodes the payload as JSON.
 */
using UnityEngine;

namespace Network.MatchEvents
{

	/// <summary>
	/// Процессор события начала матча
	/// </summary>
	public class MatchStartedEventProcessor : BaseMatchEventProcessor<MatchStartedData>
	{
		public MatchStartedEventProcessor(
			Interfaces.INakamaService nakamaService,
			Interfaces.IPlayerSpawnManagerProvider playerSpawnManagerProvider)
			: base(nakamaService, playerSpawnManagerProvider)
		{
		}

		protected override void ProcessEvent(MatchStartedData eventData)
		{
			Debug.Log($"[MatchStartedEventProcessor] Матч начался: {eventData.match_id}");
		}
	}
}
