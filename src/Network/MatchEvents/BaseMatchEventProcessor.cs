using System;
using Interfaces;
using Newtonsoft.Json;
using Network.Data;
using UnityEngine;

namespace Network.MatchEvents
{
	/// <summary>
	/// Базовый класс для процессоров событий матча
	/// </summary>
	public abstract class BaseMatchEventProcessor<TData> : IMatchEventProcessor where TData : class
	{
		protected readonly INakamaService NakamaService;
		protected readonly IPlayerSpawnManagerProvider PlayerSpawnManagerProvider;
		protected readonly IConfigService ConfigService;

		protected BaseMatchEventProcessor(
			INakamaService nakamaService,
			IPlayerSpawnManagerProvider playerSpawnManagerProvider,
			IConfigService configService = null)
		{
			NakamaService = nakamaService;
			PlayerSpawnManagerProvider = playerSpawnManagerProvider;
			ConfigService = configService;
		}

		/// <summary>
		/// Обработка события матча
		/// </summary>
		public void Process(byte[] data)
		{
			try
			{
				TData eventData;
				// The binary path is taken only when the config explicitly says true; no config
				// service means JSON.
				if (ConfigService?.AppConfig?.UseBinaryProtocol == true)
				{
					eventData = this.DeserializeBinary(data);
				}
				else
				{
					string jsonString = System.Text.Encoding.UTF8.GetString(data);
					// The payload must be UTF-8 JSON; a JSON "null" yields null, which is logged
					// below.
					eventData = JsonConvert.DeserializeObject<TData>(jsonString);
				}

				if (eventData == null)
				{
					Debug.LogError($"[{GetType().Name}] Не удалось десериализовать {typeof(TData).Name}");
					return;
				}

				ProcessEvent(eventData);
			}
			catch (Exception ex)
			{
				// All exceptions are caught here, so one bad message never stops processing of
				// later ones.
				Debug.LogError($"[{GetType().Name}] Ошибка обработки события: {ex.Message}\nStackTrace: {ex.StackTrace}");
			}
		}

		/// <summary>
		/// Обработка конкретного события (выполняется в main thread)
		/// </summary>
		protected abstract void ProcessEvent(TData eventData);

		/// <summary>
		/// Десериализация из бинарного формата (override для бинарного протокола)
		/// </summary>
		protected virtual TData DeserializeBinary(byte[] data)
		{
			// The default binary parser reads the bytes as JSON text; subclasses with a real
			// binary format override it.
			string jsonString = System.Text.Encoding.UTF8.GetString(data);
			return JsonConvert.DeserializeObject<TData>(jsonString);
		}

		/// <summary>
		/// Получение ID локального игрока
		/// </summary>
		protected string GetLocalPlayerId()
		{
			// With no session the id is "unknown", so only a player literally named that would
			// count as local.
			return NakamaService?.Session?.UserId ?? "unknown";
		}

		/// <summary>
		/// Проверка, является ли игрок локальным
		/// </summary>
		protected bool IsLocalPlayer(string playerId)
		{
			if (string.IsNullOrEmpty(playerId)) return false;
			string localPlayerId = GetLocalPlayerId();
			if (string.IsNullOrEmpty(localPlayerId)) return false;
			return playerId == localPlayerId;
		}
		
	}
}
