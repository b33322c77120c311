/*
 * Holds a list of items with add and remove operations and a wearable flag.
 */
using System.Collections.Generic;

namespace Inventory
{
    public interface IContainer
    {
        List<Item> Items { get; }
        bool IsWearable { get; }
        
        void AddItem(Item item);
        void RemoveItem(Item item);
    }
}
