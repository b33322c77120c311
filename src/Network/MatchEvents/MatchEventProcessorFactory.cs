/*
 * Maps each match opcode to one processor instance that is created up front, so the same object
 * handles every message with that opcode. Only the delta-update and world-snapshot processors
 * receive the config service, which lets them switch to binary decoding; the rest always decode
 * JSON. GetProcessor returns null for an opcode with no entry, so callers must check the result
 * before calling Process.
 */
using System.Collections.Generic;
using Common;
using Interfaces;

namespace Network.MatchEvents
{
    /// <summary>
	/// Фабрика для создания процессоров событий матча
	/// </summary>
	public class MatchEventProcessorFactory
	{
		/// <summary>
		/// Filled once in the constructor and only read after that.
		/// </summary>
		private readonly Dictionary<long, IMatchEventProcessor> processors;

		public MatchEventProcessorFactory(
			INakamaService nakamaService,
			IPlayerSpawnManagerProvider playerSpawnManagerProvider,
			IConfigService configService)
		{
			// Создаем процессоры для каждого типа события
			processors = new Dictionary<long, IMatchEventProcessor>
			{
				{ OpCodes.DELTA_UPDATE, new DeltaUpdateEventProcessor(nakamaService, playerSpawnManagerProvider, configService) },
				{ OpCodes.WORLD_SNAPSHOT, new WorldSnapshotEventProcessor(nakamaService, playerSpawnManagerProvider, configService) },
				{ OpCodes.PLAYER_JOINED, new PlayerJoinedEventProcessor(nakamaService, playerSpawnManagerProvider) },
				{ OpCodes.PLAYER_LEFT, new PlayerLeftEventProcessor(nakamaService, playerSpawnManagerProvider) },
				{ OpCodes.PLAYER_ATTACKED, new PlayerAttackedEventProcessor(nakamaService, playerSpawnManagerProvider) },
				{ OpCodes.PLAYER_DIED, new PlayerDiedEventProcessor(nakamaService, playerSpawnManagerProvider) },
				{ OpCodes.MATCH_STARTED, new MatchStartedEventProcessor(nakamaService, playerSpawnManagerProvider) },
				{ OpCodes.MATCH_ENDED, new MatchEndedEventProcessor(nakamaService, playerSpawnManagerProvider) }
			};
		}

		/// <summary>
		/// Получение процессора события по OpCode
		/// </summary>
		public IMatchEventProcessor GetProcessor(long opCode)
		{
			return processors.GetValueOrDefault(opCode);
		}
	}
}
