/*
 * Data asset for an item; its own name field hides the asset's Object.name, so the two can differ.
 */
using UnityEngine;

namespace Inventory
{
    [CreateAssetMenu(fileName = "NewItem", menuName = "Inventory/Item")]
    public class ItemSo : ScriptableObject
    {
        new public string name;
        public string displayName;
        public string description;
        public float weight;
        public Common.Animation.AnimationViewSo view;
        public Sprite icon;
    }
}
