/*
 * Holds the player's saved progress as public fields and edits it in place. AddItem and RemoveItem
 * merge counts into the first inventory stack with a matching item id. UnlockItem keeps each
 * unlocked id once. Shelter objects are matched by ObjectId: RemoveShelterObject drops every
 * match, while UpdateShelterObject and GetShelterObject act on the first match only.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Data
{
    /// <summary>
    /// The player's cloud save, stored with JsonUtility, so all state is in public fields.
    /// </summary>
    [Serializable]
    public class PlayerProgress
    {
        /// <summary>
        /// A fresh save starts at level 1 and shelter level 1, with zero experience and zero coins.
        /// </summary>
        public int Level = 1;
        public int Experience;
        public int Coins;
        public List<InventoryItemData> Inventory = new List<InventoryItemData>();
        public List<string> UnlockedItems = new List<string>();
        public List<ShelterObjectData> ShelterObjects = new List<ShelterObjectData>();
        public int ShelterLevel = 1;
        public Vector2 PlayerPosition;
        public Vector2 LastShelterPosition;
        /// <summary>Unix time (seconds) of the last save.</summary>
        public long LastSaveTime;

        public void UpdateSaveTime()
        {
            LastSaveTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        public void AddItem(string itemId, int count)
        {
            // Find returns the first stack with this id, or null, so added counts join an existing
            // stack instead of creating a second one.
            var item = Inventory.Find(i => i.ItemId == itemId);
            if (item != null)
            {
                item.Count += count;
            }
            else
            {
                // For example, AddItem("wood", 3) on an empty inventory creates one stack with
                // Count 3. A second AddItem("wood", 2) raises that stack to 5.
                Inventory.Add(new InventoryItemData { ItemId = itemId, Count = count });
            }
        }

        /// <summary>False (and nothing removed) when there are fewer than count.</summary>
        public bool RemoveItem(string itemId, int count)
        {
            var item = Inventory.Find(i => i.ItemId == itemId);
            // The check comes before any change, so a failed call leaves the stack as it was. With
            // 5 held, removing 7 returns false.
            if (item == null || item.Count < count)
            {
                return false;
            }
            item.Count -= count;
            // A stack emptied exactly is removed, so no zero-count entry stays behind. With 5
            // held, removing 5 drops the entry, while removing 3 leaves 2.
            if (item.Count == 0)
            {
                Inventory.Remove(item);
            }
            return true;
        }

        public void UnlockItem(string itemId)
        {
            if (!UnlockedItems.Contains(itemId))
            {
                UnlockedItems.Add(itemId);
            }
        }

        public void AddShelterObject(ShelterObjectData shelterObject)
        {
            // Appended as given, with no check for an existing ObjectId.
            ShelterObjects.Add(shelterObject);
        }

        public bool RemoveShelterObject(string objectId)
        {
            // RemoveAll returns how many objects it removed, so this is true when at least one
            // object had the id.
            return ShelterObjects.RemoveAll(o => o.ObjectId == objectId) > 0;
        }

        public bool UpdateShelterObject(string objectId, ShelterObjectData updatedData)
        {
            // Only the first object with this id is replaced, and the whole reference is swapped.
            // The ObjectId inside updatedData is not compared with objectId.
            int index = ShelterObjects.FindIndex(o => o.ObjectId == objectId);
            if (index < 0) return false;
            ShelterObjects[index] = updatedData;
            return true;
        }

        public ShelterObjectData GetShelterObject(string objectId)
        {
            return ShelterObjects.Find(o => o.ObjectId == objectId);
        }

        public List<ShelterObjectData> GetShelterObjectsByType(string objectType)
        {
            // FindAll returns a new list holding the same object references, so adding to or
            // removing from the result leaves ShelterObjects unchanged.
            return ShelterObjects.FindAll(o => o.ObjectType == objectType);
        }

        public void ClearShelter()
        {
            ShelterObjects.Clear();
        }

        /// <summary>Raises ShelterLevel by one.</summary>
        public bool UpgradeShelter()
        {
            // There is no upper bound, and the call always reports success.
            ShelterLevel++;
            return true;
        }
    }

    /// <summary>
    /// A stack of one item in <see cref="PlayerProgress.Inventory"/>.
    /// </summary>
    [Serializable]
    public class InventoryItemData
    {
        public string ItemId;
        public int Count;
    }
}
