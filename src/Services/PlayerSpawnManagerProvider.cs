/*
 * Returns the active scene's PlayerSpawnManager, found by searching loaded objects. The result is
 * cached until the active scene's hash changes; the cache is then dropped and the next call
 * searches again.
 */
using Interfaces;
using Network;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Services
{
    /// <summary>
    /// Провайдер для PlayerSpawnManager с кэшированием per-scene
    /// </summary>
    public class PlayerSpawnManagerProvider : IPlayerSpawnManagerProvider
    {
        private PlayerSpawnManager cachedInstance;
        /// <summary>
        /// Hash of the scene in which the cached instance was looked up, compared on every Get
        /// call.
        /// </summary>
        private int lastSceneHash;

        /// <summary>
        /// Получить экземпляр PlayerSpawnManager
        /// </summary>
        public PlayerSpawnManager Get()
        {
            Scene currentScene = SceneManager.GetActiveScene();
            int currentSceneHash = currentScene.GetHashCode();

            // Обновляем кэш если сцена изменилась
            if (lastSceneHash != currentSceneHash)
            {
                cachedInstance = null;
                lastSceneHash = currentSceneHash;
            }

            // Кэшируем результат для performance
            if (cachedInstance == null)
            {
                // Runs whenever nothing is cached. Unity's overloaded null check also treats a
                // destroyed manager as null. A failed search leaves the cache empty, so the next
                // call searches and warns again.
                cachedInstance = Object.FindFirstObjectByType<PlayerSpawnManager>();
                if (cachedInstance != null)
                {
                    Debug.Log($"[PlayerSpawnManagerProvider] PlayerSpawnManager найден в сцене {currentScene.name}");
                }
                else
                {
                    Debug.LogWarning($"[PlayerSpawnManagerProvider] PlayerSpawnManager не найден в сцене {currentScene.name}");
                }
            }

            return cachedInstance;
        }

        /// <summary>
        /// Проверить доступность PlayerSpawnManager
        /// </summary>
        public bool IsAvailable()
        {
            // Goes through Get, so it can trigger the search and its log output.
            return Get() != null;
        }
    }
}
