/*
 * Base for weapon items that carry an animated view and a bullet prefab, with subclasses supplying
 * Attack; WeaponSo adds damage, cooldown, range and the weapon type that ChangeWeapon reads.
 */
using Common.Items;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Inventory.Items.Weapons
{
    public abstract class Weapon : Item, Common.Animation.IAnimatedView
    {
        [field: SerializeField] public Common.Animation.AnimationViewRenderer View { get; set; }
        [SerializeField] public GameObject bulletPrefab;
        public abstract void Attack();
    }

    [CreateAssetMenu(fileName = "NewWeapon", menuName = "Inventory/Weapon")]
    public class WeaponSo : ItemSo
    {
        public int damage;
        public float cooldown;
        public float range;
        public WeaponTypes weaponType;
    }
}
