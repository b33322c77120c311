using UnityEngine;
using Characters.StateMachine;
using Inventory;

namespace Interfaces
{
    /// <summary>
    /// Interface for remote characters (NPCs and other players)
    /// Adapter pattern for network synchronization
    /// </summary>
    public interface IRemoteCharacter : IMovableEntity
    {
        /// <summary>
        /// Set target position for interpolation (called when receiving network update)
        /// </summary>
        void SetTargetPosition(Vector2 position, float speed = 0f);
        
        /// <summary>
        /// Set running state (called when receiving network update)
        /// </summary>
        void SetRunning(bool isRunning);
        
        /// <summary>
        /// Sync state from network (called periodically)
        /// </summary>
        void SyncState(Vector2 position, float health, int weaponType, bool isRunning = false, bool isAttacking = false, bool isUsing = false, bool isWorking = false);
        
        /// <summary>
        /// Inventory controller for this remote character
        /// </summary>
        InventoryController Inventory { get; }
        
        /// <summary>
        /// State machine for this remote character
        /// </summary>
        CharacterStateMachine StateMachine { get; }
    }
}
