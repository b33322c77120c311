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
		private readonly Dictionary<long, IMatchEventProcessor> processors;

		public MatchEventProcessorFactory(
			INakamaService nakamaService,
			IPlayerSpawnManagerProvider playerSpawnManagerProvider,
			IConfigService configService)
		{
			// Создаем процессоры для каждого типа события
			processors = new Dictionary<long, IMatchEventProcessor>
			{
				{ 12L, new DeltaUpdateEventProcessor(nakamaService, playerSpawnManagerProvider, configService) },
				{ 23L, new WorldSnapshotEventProcessor(nakamaService, playerSpawnManagerProvider, configService) },
				{ 10L, new PlayerJoinedEventProcessor(nakamaService, playerSpawnManagerProvider) },
				{ 11L, new PlayerLeftEventProcessor(nakamaService, playerSpawnManagerProvider) },
				{ 13L, new PlayerAttackedEventProcessor(nakamaService, playerSpawnManagerProvider) },
				{ 14L, new PlayerDiedEventProcessor(nakamaService, playerSpawnManagerProvider) },
				{ 30L, new MatchStartedEventProcessor(nakamaService, playerSpawnManagerProvider) },
				{ 31L, new MatchEndedEventProcessor(nakamaService, playerSpawnManagerProvider) }
			};
		}

		/// <summary>
		/// Получение процессора события по OpCode
		/// </summary>
		public IMatchEventProcessor GetProcessor(long opCode)
		{
			// Returns null for unknown opcodes; callers must check before calling Process.
			return processors.GetValueOrDefault(opCode);
		}
	}
}
