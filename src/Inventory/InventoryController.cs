/*
 * Holds a character's equipped clothing, armor, weapons and containers and keeps their animated
 * views updated. One of the two Initialize overloads must run first. It stores the character, and
 * then either binds the weapon keys for the player or takes the mover for an NPC. InitializeCommon
 * then builds ViewsForProcessing from the filled slots, makes FirstWeapon current, snapshots the
 * container slots and initializes every view. After that, FixedUpdate refreshes each view every
 * physics step. Item lookups and removal walk SlotsWithContainers, and ChangeWeapon updates the
 * current weapon and raises ChangeWeaponEvent for listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Characters.LocalNPC;
using UnityEngine;
using UnityEngine.Serialization;
using Common.Items;
using Common.Animation;
using Interfaces;
using Inventory.Items.Armors.BodyArmor;
using Inventory.Items.Armors.Helmets;
using Inventory.Items.Clothing.Down;
using Inventory.Items.Clothing.Top;
using Inventory.Items.Containers;
using Inventory.Items.Containers.Backpacks;
using Inventory.Items.Weapons;

namespace Inventory
{
    public class InventoryController : MonoBehaviour
    {
        /// <summary>
        /// Raised only by ChangeWeapon, after CurrentWeapon and CurrentWeaponType are updated.
        /// </summary>
        public event Action<WeaponTypes> ChangeWeaponEvent;
        
        private PlayerInput input;

        [field: SerializeField] public ClothingTop ClothingTop { get; private set; }
        [field: SerializeField] public ClothingDown ClothingDown { get; private set; }
        [field: SerializeField] public BodyArmor Vest { get; private set; }
        [field: SerializeField] public Helmet Headgear { get; private set; }

        [field: SerializeField] public Items.Weapons.Weapon CurrentWeapon { get; private set; }
        [field: SerializeField] public Items.Weapons.Weapon MeleeWeapon { get; private set; }
        [field: SerializeField] public Items.Weapons.Weapon FirstWeapon { get; private set; }
        [field: SerializeField] public Items.Weapons.Weapon SecondWeapon { get; private set; }
        [field: SerializeField] public Items.Weapons.Weapon ThrowWeapon { get; private set; }
        /// <summary>
        /// Set only in ChangeWeapon; InitializeCommon picks FirstWeapon without setting it, so it
        /// keeps its default until the first switch.
        /// </summary>
        public WeaponTypes CurrentWeaponType { get; private set; }

        [field: SerializeField] public Backpack Backpack { get; private set; }
        [field: SerializeField] public SafeContainer SafeContainer { get; private set; }

        public List<IAnimatedView> ViewsForProcessing { get; private set; }

        /// <summary>
        /// Filled once in InitializeCommon with top, down, vest, backpack and safe container in
        /// that order; later Equip calls replace the properties but not the entries in this array.
        /// </summary>
        public IContainer[] SlotsWithContainers { get; private set; }

        private IControllableCharacter character;
        private IMover mover;

        private bool isInitialized = false;

        /// <summary>
        /// Player path: mover stays null, so FixedUpdate passes a null direction to the views,
        /// with or without input.
        /// </summary>
        public void Initialize(IControllableCharacter character, PlayerInput input = null)
        {
            this.character = character;
            if (input != null)
            {
                this.input = input;
                HandleInput();
            }

            InitializeCommon();
        }
        
        public void Initialize(NpcBaseHuman character)
        {
            this.character = character;
            this.mover = character.GetMover();

            InitializeCommon();
        }

        private void InitializeCommon()
        {
            ViewsForProcessing = new List<IAnimatedView>();

            // Unity's object truth test skips empty or destroyed slots; SafeContainer is never
            // added, so it gets no view updates.
            if (ClothingTop) ViewsForProcessing.Add(ClothingTop);
            if (ClothingDown) ViewsForProcessing.Add(ClothingDown);
            if (Vest) ViewsForProcessing.Add(Vest);
            if (Headgear) ViewsForProcessing.Add(Headgear);
            if (MeleeWeapon) ViewsForProcessing.Add(MeleeWeapon);
            if (FirstWeapon) ViewsForProcessing.Add(FirstWeapon);
            if (SecondWeapon) ViewsForProcessing.Add(SecondWeapon);
            if (ThrowWeapon) ViewsForProcessing.Add(ThrowWeapon);
            if (Backpack) ViewsForProcessing.Add(Backpack);


            // If FirstWeapon is empty, CurrentWeapon keeps its serialized value.
            SetCurrentWeapon(FirstWeapon);

            SlotsWithContainers = new IContainer[]
                { ClothingTop, ClothingDown, Vest, Backpack, SafeContainer };

            ItemsInitialize();

            // Set last, so FixedUpdate does nothing until the view list exists and every view is
            // initialized.
            isInitialized = true;
        }

        private void SetCurrentWeapon(Items.Weapons.Weapon weapon)
        {
            if (weapon) CurrentWeapon = weapon;
        }

        private void FixedUpdate()
        {
            if (!isInitialized) return;

            foreach (var item in ViewsForProcessing)
            {
                if (item != null)
                {
                    // Player views (with or without input) get no direction; NPC views are
                    // driven by the mover's direction.
                    if (input != null || mover == null)
                    {
                        item.View.UpdateView(null);
                    }
                    else
                    {
                        item.View.UpdateView(mover.GetDirection());
                    }
                }
            }
        }

        private void HandleInput()
        {
            // Each lambda reads the slot when the key is pressed, so weapons equipped later are
            // used; an empty slot is ignored by ChangeWeapon.
            input.Combat.MeleeWeapon.started += _ => ChangeWeapon(MeleeWeapon);
            input.Combat.FirstWeapon.started += _ => ChangeWeapon(FirstWeapon);
            input.Combat.SecondWeapon.started += _ => ChangeWeapon(SecondWeapon);
            input.Combat.ThrowWeapon.started += _ => ChangeWeapon(ThrowWeapon);
        }

        private void ItemsInitialize()
        {
            foreach (var view in ViewsForProcessing)
            {
                // Views get the same input the controller holds, which is null on the NPC path.
                if (view != null) view.View.Initialize(character, input);
            }
        }

        public void ChangeWeapon(Items.Weapons.Weapon weapon)
        {
            if (!weapon) return;

            // The weapon's properties must be a WeaponSo, or this cast throws InvalidCastException
            // before anything changes.
            CurrentWeaponType = ((WeaponSo)weapon.properties).weaponType;
            SetCurrentWeapon(weapon);

            ChangeWeaponEvent?.Invoke(CurrentWeaponType);
        }

        /// <summary>
        /// These setters only swap the reference: the item is not added to ViewsForProcessing or
        /// SlotsWithContainers and its view is not initialized.
        /// </summary>
        public void EquipClothingTop(ClothingTop clothing) => ClothingTop = clothing;

        public void EquipClothingDown(ClothingDown clothing) => ClothingDown = clothing;

        public void EquipVest(BodyArmor armor) => Vest = armor;

        public void EquipHeadGear(Helmet helmet) => Headgear = helmet;

        /// <summary>
        /// Fills the first weapon slot, then the second, through the character's inventory; when
        /// both are taken the weapon is not equipped.
        /// </summary>
        public void EquipWeapon(Items.Weapons.Weapon weapon)
        {
            if (!character.Inventory.HasFirstWeapon())
            {
                character.Inventory.EquipFirstWeapon(weapon);
            }
            else if (!character.Inventory.HasSecondWeapon())
            {
                character.Inventory.EquipSecondWeapon(weapon);
            }
        }

        public void EquipFirstWeapon(Items.Weapons.Weapon weapon)
        {
            // A copy of the passed weapon is made under the character's transform, keeping its
            // local offset, so a prefab can be passed in; the copy's view is initialized,
            // registered for updates and made current, which raises ChangeWeaponEvent.
            FirstWeapon = Instantiate(weapon, character.Transform, false);
            FirstWeapon.View.Initialize(character, input);
            ViewsForProcessing.Add(FirstWeapon);
            ChangeWeapon(FirstWeapon);
        }

        public void EquipSecondWeapon(Items.Weapons.Weapon weapon)
        {
            SecondWeapon = Instantiate(weapon, character.Transform, false);
            SecondWeapon.View.Initialize(character, input);
            ViewsForProcessing.Add(SecondWeapon);
            ChangeWeapon(SecondWeapon);
        }

        /// <summary>
        /// Unlike the first and second slots, melee and throw weapons are stored as given, without
        /// a copy or view setup.
        /// </summary>
        public void EquipMeleeWeapon(Items.Weapons.Weapon weapon) => MeleeWeapon = weapon;

        public void EquipThrowWeapon(Items.Weapons.Weapon weapon) => ThrowWeapon = weapon;

        public void EquipBackpack(Backpack backpack) => Backpack = backpack;

        /// <summary>
        /// Each getter returns null when its slot is empty.
        /// </summary>
        public List<Item> GetClothingTopItems() => ClothingTop?.Items;

        public List<Item> GetClothingDownItems() => ClothingDown?.Items;

        public List<Item> GetVestItems() => Vest?.Items;

        public List<Item> GetBackpackItems() => Backpack?.Items;

        public List<Item> GetSafeContainerItems() => SafeContainer?.Items;

        /// <summary>
        /// Results come in slot order: top, down, vest, backpack, safe container. For example, one
        /// matching item in the vest and two in the backpack yield three items, with the vest's
        /// item first.
        /// </summary>
        public List<T> GetItemsOfType<T>() where T : Item
        {
            var items = new List<T>();
            foreach (var slot in SlotsWithContainers)
            {
                // Empty slots (no backpack, no vest) are skipped.
                if (slot == null) continue;
                items.AddRange(slot.Items.OfType<T>().ToList());
            }

            return items;
        }

        public bool HasItemsOfType<T>() where T : Item => this.GetItemsOfType<T>().FirstOrDefault() != null;

        public void RemoveItem(Item item)
        {
            foreach (var slot in SlotsWithContainers)
            {
                if (slot == null) continue;
                // Only the first item equal to the argument is removed; returning right away also
                // ends the loop over the container that was just changed.
                foreach (var currentItem in slot.Items.Where(currentItem => currentItem.Equals(item)))
                {
                    slot.RemoveItem(currentItem);
                    return;
                }
            }
        }

        public void UseItem(Item item)
        {
            // Nothing happens when every container slot is empty, even for a weapon.
            if (!HasItemsOfType<Item>())
                return;

            // Using a consumable only removes it from the first container holding it.
            if (item is Items.Consumables.Consumable)
            {
                RemoveItem(item);
                return;
            }

            // A weapon goes into the first free one of the two firearm slots; with both filled
            // nothing happens.
            if (item is Items.Weapons.Weapon weapon)
            {
                if (!FirstWeapon)
                {
                    EquipFirstWeapon(weapon);
                    return;
                }

                if (!SecondWeapon)
                {
                    EquipSecondWeapon(weapon);
                }
            }
        }

        /// <summary>
        /// Unity's overloaded comparison treats a destroyed weapon as absent here too.
        /// </summary>
        public bool HasFirstWeapon() => FirstWeapon != null;

        public bool HasSecondWeapon() => SecondWeapon != null;
    }
}
