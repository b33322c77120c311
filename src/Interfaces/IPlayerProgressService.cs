using System.Threading.Tasks;
using System.Collections.Generic;
using Data;
using UnityEngine;

namespace Interfaces
{
    /// <summary>
    /// Interface for player progress service - abstraction for progress operations
    /// Allows for testing with mocks and future replacement without affecting dependent code
    /// </summary>
    public interface IPlayerProgressService
    {
        /// <summary>
        /// Current player progress data
        /// </summary>
        PlayerProgress PlayerProgress { get; }
        
        /// <summary>
        /// Whether progress has been loaded
        /// </summary>
        bool IsProgressLoaded { get; }
        
        /// <summary>
        /// Load player progress from storage
        /// </summary>
        Task<bool> LoadProgressAsync();
        
        /// <summary>
        /// Save current progress to storage
        /// </summary>
        Task<bool> SaveProgressAsync();
        
        /// <summary>
        /// Save progress with custom data
        /// </summary>
        /// <param name="progress">Progress data to save</param>
        Task<bool> SaveProgressAsync(PlayerProgress progress);
        
        /// <summary>
        /// Reset progress to default values
        /// </summary>
        void ResetProgress();
        
        /// <summary>
        /// Add experience points
        /// </summary>
        /// <param name="amount">Amount of experience to add</param>
        void AddExperience(int amount);
        
        /// <summary>
        /// Add currency to player
        /// </summary>
        /// <param name="amount">Amount of currency to add</param>
        void AddCoins(int amount);
        
        /// <summary>
        /// Set player position
        /// </summary>
        /// <param name="position">New player position</param>
        void SetPlayerPosition(Vector2 position);
        
        /// <summary>
        /// Add item to inventory
        /// </summary>
        /// <param name="itemId">Item ID</param>
        /// <param name="count">Number of items to add</param>
        void AddItem(string itemId, int count = 1);
        
        /// <summary>
        /// Remove item from inventory
        /// </summary>
        /// <param name="itemId">Item ID</param>
        /// <param name="count">Number of items to remove</param>
        bool RemoveItem(string itemId, int count = 1);
        
        /// <summary>
        /// Unlock item in collection
        /// </summary>
        /// <param name="itemId">Item ID</param>
        void UnlockItem(string itemId);
        
        // Shelter Management Methods
        
        /// <summary>
        /// Add object to shelter
        /// </summary>
        /// <param name="shelterObject">Object to add to shelter</param>
        void AddShelterObject(ShelterObjectData shelterObject);
        
        /// <summary>
        /// Remove object from shelter
        /// </summary>
        /// <param name="objectId">Object ID to remove</param>
        bool RemoveShelterObject(string objectId);
        
        /// <summary>
        /// Update shelter object data
        /// </summary>
        /// <param name="objectId">Object ID</param>
        /// <param name="updatedData">Updated object data</param>
        bool UpdateShelterObject(string objectId, ShelterObjectData updatedData);
        
        /// <summary>
        /// Get shelter object by ID
        /// </summary>
        /// <param name="objectId">Object ID</param>
        /// <returns>Shelter object data or null if not found</returns>
        ShelterObjectData GetShelterObject(string objectId);
        
        /// <summary>
        /// Get all objects of specific type from shelter
        /// </summary>
        /// <param name="objectType">Object type to search for</param>
        /// <returns>List of objects of specified type</returns>
        List<ShelterObjectData> GetShelterObjectsByType(string objectType);
        
        /// <summary>
        /// Get all shelter objects
        /// </summary>
        /// <returns>List of all shelter objects</returns>
        List<ShelterObjectData> GetAllShelterObjects();
        
        /// <summary>
        /// Clear all shelter objects
        /// </summary>
        void ClearShelter();
        
        /// <summary>
        /// Upgrade shelter level
        /// </summary>
        /// <returns>True if upgrade was successful</returns>
        bool UpgradeShelter();
        
        /// <summary>
        /// Set shelter position in the world
        /// </summary>
        /// <param name="position">New shelter position</param>
        void SetShelterPosition(Vector2 position);
    }
}
