/*
 * Finds the remote controller for a player id, spawning the player the first time the id is seen.
 * It also offers a direct transform write for objects that lack that controller. It stores only
 * the spawn-manager provider and asks it for the manager on each call, so it always uses whatever
 * manager the provider currently returns.
 */
using System;
using Characters.Player;
using Common.Logging;
using Interfaces;
using UnityEngine;
using Logger = Common.Logging.Logger;

namespace Network
{
	/// <summary>
	/// Вспомогательный класс для синхронизации игроков
	/// </summary>
	public class PlayerSyncHelper
	{
		private readonly IPlayerSpawnManagerProvider spawnManagerProvider;

		public PlayerSyncHelper(IPlayerSpawnManagerProvider spawnManagerProvider)
		{
			// A null provider makes construction fail immediately instead of on first use.
			this.spawnManagerProvider =
				spawnManagerProvider ?? throw new ArgumentNullException(nameof(spawnManagerProvider));
		}

		/// <summary>
		/// Получение или спавн удаленного игрока
		/// </summary>
		public RemotePlayerController GetOrSpawnRemotePlayer(string userId, Vector2 position2D)
		{
			if (string.IsNullOrEmpty(userId))
			{
				Logger.Warning("userId пустой", nameof(PlayerSyncHelper));
				return null;
			}

			PlayerSpawnManager spawnManager = this.spawnManagerProvider?.Get();
			if (spawnManager == null)
			{
				Logger.Warning("PlayerSpawnManager недоступен", nameof(PlayerSyncHelper));
				return null;
			}

			GameObject playerObj = spawnManager.GetPlayerById(userId);

			// An existing object without RemotePlayerController yields null, which sends
			// DeltaUpdateEventProcessor to UpdatePositionFallback.
			if (playerObj != null)
			{
				return playerObj.GetComponent<RemotePlayerController>();
			}

			// SpawnRemotePlayer returns nothing, so the id is looked up again afterwards. A null
			// result means no object was recorded, for example because no prefab is assigned.
			spawnManager.SpawnRemotePlayer(userId, position2D);

			playerObj = spawnManager.GetPlayerById(userId);
			if (playerObj != null)
			{
				return playerObj.GetComponent<RemotePlayerController>();
			}

			Logger.Error($"Не удалось заспавнить игрока {userId}", nameof(PlayerSyncHelper));
			return null;
		}

		/// <summary>
		/// Получение RemotePlayerController для игрока
		/// </summary>
		public RemotePlayerController GetRemotePlayerController(GameObject player)
		{
			return player != null ? player.GetComponent<RemotePlayerController>() : null;
		}

		/// <summary>
		/// Обновление позиции игрока (fallback если RemotePlayerController не найден)
		/// </summary>
		public void UpdatePositionFallback(GameObject player, Vector2 position, string userId)
		{
			if (player == null) return;

			// Writes the transform directly, not through the Rigidbody2D, and the Vector2 sets z
			// to 0.
			player.transform.position = position;
			Logger.Warning($"RemotePlayerController не найден для игрока {userId}, используется fallback обновление позиции", nameof(PlayerSyncHelper));
		}
	}
}
