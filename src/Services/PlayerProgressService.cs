/*
 * Holds the player's PlayerProgress in memory and moves it to and from cloud storage as JSON
 * through the injected INakamaService, under one fixed collection and key. LoadProgressAsync
 * replaces the in-memory object with the stored one, or with a fresh one when nothing is stored,
 * and sets IsProgressLoaded. SaveProgressAsync stamps the save time and writes the progress back.
 * The remaining methods change or read the in-memory progress by forwarding to PlayerProgress and
 * logging, and persist nothing themselves, so a save call is needed afterwards. Both cloud calls
 * first require the service to report an authenticated user.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Data;
using Interfaces;
using Reflex.Attributes;

namespace Services
{
    /// <summary>
    /// Сервис для работы с прогрессом игрока с интегрированным SAVE-LOAD
    /// </summary>
    public class PlayerProgressService : IPlayerProgressService
    {
        /// <summary>
        /// Filled by Reflex field injection after the object is built, so the constructor cannot
        /// use it. If it were still null, reading it inside the try blocks of LoadProgressAsync and
        /// SaveProgressAsync would throw, and those methods would return false.
        /// </summary>
        [Inject] private INakamaService nakamaService;

        /// <summary>
        /// Load and save share this collection and the key below, so the player has a single stored
        /// progress record. Changing either value means earlier saves are no longer read.
        /// </summary>
        private const string PROGRESS_COLLECTION = "player_progress";
        private const string PROGRESS_KEY = "main_progress";

        public PlayerProgress PlayerProgress { get; private set; }
        public bool IsProgressLoaded { get; private set; }

        /// <summary>
        /// Starts with an empty PlayerProgress so the mutators work before any load.
        /// IsProgressLoaded stays false until a load or reset succeeds.
        /// </summary>
        public PlayerProgressService()
        {
            PlayerProgress = new PlayerProgress();
        }

        /// <summary>
        /// Загрузить данные игрока из облака
        /// </summary>
        public async Task<bool> LoadProgressAsync()
        {
            try
            {
                // Without authentication the method returns false and leaves both PlayerProgress
                // and IsProgressLoaded untouched.
                if (!nakamaService.IsAuthenticated)
                {
                    UnityEngine.Debug.LogError("[PlayerProgressService] Пользователь не авторизован");
                    return false;
                }

                var savedData = await nakamaService.LoadDataAsync(PROGRESS_COLLECTION, PROGRESS_KEY);
                // A null or empty string means no saved record, which is not an error: a fresh
                // progress is created below and the result is still true.
                if (!string.IsNullOrEmpty(savedData))
                {
                    // The whole object is replaced, so a reference to the old PlayerProgress taken
                    // earlier no longer reflects the service's state.
                    PlayerProgress = UnityEngine.JsonUtility.FromJson<PlayerProgress>(savedData);
                    IsProgressLoaded = true;
                    UnityEngine.Debug.Log("[PlayerProgressService] Прогресс загружен успешно");
                    return true;
                }

                // Создаем новые данные если нет сохраненных
                PlayerProgress = new PlayerProgress();
                IsProgressLoaded = true;
                UnityEngine.Debug.Log("[PlayerProgressService] Создан новый прогресс");
                return true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError($"[PlayerProgressService] Ошибка загрузки прогресса: {e.Message}");
                // If the storage call or JSON parsing throws, PlayerProgress keeps its previous
                // value, but IsProgressLoaded becomes false even if an earlier load had succeeded.
                IsProgressLoaded = false;
                return false;
            }
        }

        /// <summary>
        /// Сохранить данные игрока в облако
        /// </summary>
        public async Task<bool> SaveProgressAsync()
        {
            // Saves the current in-memory progress through the overload below, so the same
            // authentication and null checks apply.
            return await SaveProgressAsync(PlayerProgress);
        }

        /// <summary>
        /// Сбросить прогресс игрока
        /// </summary>
        public void ResetProgress()
        {
            // The reset is local only: the stored record stays unchanged until SaveProgressAsync
            // runs. IsProgressLoaded is set to true so the blank progress is treated as loaded.
            PlayerProgress = new PlayerProgress();
            IsProgressLoaded = true;
            UnityEngine.Debug.Log("[PlayerProgressService] Прогресс сброшен");
        }
    
        /// <summary>
        /// Checks authentication, then null, then stamps the save time on the given object,
        /// serializes it with JsonUtility and writes it. It returns true only when the storage
        /// write finishes without throwing.
        /// </summary>
        public async Task<bool> SaveProgressAsync(PlayerProgress progress)
        {
            try
            {
                if (!nakamaService.IsAuthenticated)
                {
                    UnityEngine.Debug.LogError("[PlayerProgressService] Пользователь не авторизован");
                    return false;
                }

                // Null input is reported and rejected, not replaced with a fresh progress.
                if (progress == null)
                {
                    UnityEngine.Debug.LogError("[PlayerProgressService] Прогресс для сохранения равен null");
                    return false;
                }

                // Обновляем время последнего сохранения
                progress.UpdateSaveTime();
            
                // Сериализуем в JSON
                var json = UnityEngine.JsonUtility.ToJson(progress);
            
                // Сохраняем в Nakama Storage
                await nakamaService.SaveDataAsync(PROGRESS_COLLECTION, PROGRESS_KEY, json);
            
                // Success is logged only after the awaited write returns. The save time stamped
                // above stays on the object even when the write throws.
                UnityEngine.Debug.Log("[PlayerProgressService] Прогресс сохранен успешно");
                return true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError($"[PlayerProgressService] Ошибка сохранения прогресса: {e.Message}");
                return false;
            }
        }

        #region Методы для работы с прогрессом

        /// <summary>
        /// Добавить опыт игроку
        /// </summary>
        public void AddExperience(int amount)
        {
            // Like every mutator below, this does nothing and logs nothing when PlayerProgress is
            // null.
            if (PlayerProgress != null)
            {
                // No range check is applied, so a negative amount subtracts; for example, 100 plus
                // -30 leaves 70.
                PlayerProgress.Experience += amount;
                UnityEngine.Debug.Log($"[PlayerProgressService] Добавлено опыта: {amount}, всего: {PlayerProgress.Experience}");
            }
        }

        /// <summary>
        /// Добавить монеты игроку
        /// </summary>
        public void AddCoins(int amount)
        {
            if (PlayerProgress != null)
            {
                // Coins get the same unchecked addition as experience, so a negative amount can
                // take the total below zero; for example, 10 plus -30 gives -20.
                PlayerProgress.Coins += amount;
                UnityEngine.Debug.Log($"[PlayerProgressService] Добавлено монет: {amount}, всего: {PlayerProgress.Coins}");
            }
        }

        /// <summary>
        /// Установить позицию игрока
        /// </summary>
        public void SetPlayerPosition(UnityEngine.Vector2 position)
        {
            if (PlayerProgress != null)
            {
                // Only the in-memory value changes; it reaches storage on the next save.
                PlayerProgress.PlayerPosition = position;
                UnityEngine.Debug.Log($"[PlayerProgressService] Позиция игрока обновлена: {position}");
            }
        }

        /// <summary>
        /// Добавить предмет в инвентарь
        /// </summary>
        public void AddItem(string itemId, int count = 1)
        {
            if (PlayerProgress != null)
            {
                // How count merges into an existing entry is decided by PlayerProgress.AddItem.
                PlayerProgress.AddItem(itemId, count);
                UnityEngine.Debug.Log($"[PlayerProgressService] Добавлен предмет: {itemId} x{count}");
            }
        }

        /// <summary>
        /// Удалить предмет из инвентаря
        /// </summary>
        public bool RemoveItem(string itemId, int count = 1)
        {
            if (PlayerProgress != null)
            {
                // The boolean from PlayerProgress.RemoveItem is passed through unchanged and a
                // false result is logged as a warning. A null progress also yields false.
                var result = PlayerProgress.RemoveItem(itemId, count);
                if (result)
                {
                    UnityEngine.Debug.Log($"[PlayerProgressService] Удален предмет: {itemId} x{count}");
                }
                else
                {
                    UnityEngine.Debug.LogWarning($"[PlayerProgressService] Не удалось удалить предмет: {itemId} x{count}");
                }
                return result;
            }
            return false;
        }

        /// <summary>
        /// Разблокировать предмет
        /// </summary>
        public void UnlockItem(string itemId)
        {
            if (PlayerProgress != null)
            {
                PlayerProgress.UnlockItem(itemId);
                UnityEngine.Debug.Log($"[PlayerProgressService] Разблокирован предмет: {itemId}");
            }
        }

        /// <summary>
        /// Добавить объект убежища
        /// </summary>
        public void AddShelterObject(ShelterObjectData shelterObject)
        {
            if (PlayerProgress != null)
            {
                PlayerProgress.AddShelterObject(shelterObject);
                // The log line reads shelterObject.CatalogId, so a null argument throws
                // NullReferenceException here if AddShelterObject did not already throw.
                UnityEngine.Debug.Log($"[PlayerProgressService] Добавлен объект убежища: {shelterObject.CatalogId}");
            }
        }

        /// <summary>
        /// Удалить объект убежища
        /// </summary>
        public bool RemoveShelterObject(string objectId)
        {
            if (PlayerProgress != null)
            {
                // Unlike RemoveItem, a failed removal is not logged; only the returned boolean
                // tells the caller.
                var result = PlayerProgress.RemoveShelterObject(objectId);
                if (result)
                {
                    UnityEngine.Debug.Log($"[PlayerProgressService] Удален объект убежища: {objectId}");
                }
                return result;
            }
            return false;
        }

        /// <summary>
        /// Обновить позицию объекта убежища
        /// </summary>
        public bool UpdateShelterObject(string objectId, ShelterObjectData updatedData)
        {
            if (PlayerProgress != null)
            {
                // Returns the result of PlayerProgress.UpdateShelterObject, or false when
                // PlayerProgress is null.
                var result = PlayerProgress.UpdateShelterObject(objectId, updatedData);
                if (result)
                {
                    UnityEngine.Debug.Log($"[PlayerProgressService] Обновлен объект убежища: {objectId}");
                }
                return result;
            }
            return false;
        }

        /// <summary>
        /// Получить объект убежища по ID
        /// </summary>
        public ShelterObjectData GetShelterObject(string objectId)
        {
            // Null-conditional access returns null when PlayerProgress is null, without logging.
            return PlayerProgress?.GetShelterObject(objectId);
        }

        /// <summary>
        /// Получить все объекты определенного типа
        /// </summary>
        public List<ShelterObjectData> GetShelterObjectsByType(string objectType)
        {
            // Never returns null: when PlayerProgress or its lookup result is null, a new empty
            // list comes back.
            return PlayerProgress?.GetShelterObjectsByType(objectType) ?? new List<ShelterObjectData>();
        }

        /// <summary>
        /// Получить все объекты убежища
        /// </summary>
        public List<ShelterObjectData> GetAllShelterObjects()
        {
            // When ShelterObjects is null, a new empty list is returned, and items added to that
            // list never reach the progress.
            return PlayerProgress?.ShelterObjects ?? new List<ShelterObjectData>();
        }

        /// <summary>
        /// Очистить все объекты в убежище
        /// </summary>
        public void ClearShelter()
        {
            if (PlayerProgress != null)
            {
                PlayerProgress.ClearShelter();
                UnityEngine.Debug.Log("[PlayerProgressService] Убежище очищено");
            }
        }

        /// <summary>
        /// Улучшить убежище
        /// </summary>
        public bool UpgradeShelter()
        {
            if (PlayerProgress != null)
            {
                // The level in the log is read after the upgrade, so it shows the new level.
                var result = PlayerProgress.UpgradeShelter();
                if (result)
                {
                    UnityEngine.Debug.Log($"[PlayerProgressService] Убежище улучшено до уровня {PlayerProgress.ShelterLevel}");
                }
                return result;
            }
            return false;
        }

        /// <summary>
        /// Установить позицию игрока в убежище
        /// </summary>
        public void SetShelterPosition(UnityEngine.Vector2 position)
        {
            if (PlayerProgress != null)
            {
                // Kept separately from PlayerPosition, which SetPlayerPosition sets.
                PlayerProgress.LastShelterPosition = position;
                UnityEngine.Debug.Log($"[PlayerProgressService] Позиция в убежище обновлена: {position}");
            }
        }

        #endregion
    }
}
