/*
 * A trigger-area pickup the player interacts with: entering registers it as the player's current
 * interactable, leaving clears that, and Interact applies the pickup and destroys the object.
 */
using Characters.Player;
using Interfaces;
using Inventory.Items.Weapons;
using UnityEngine;

namespace Inventory
{
    public class PickupItem : MonoBehaviour, IInteractable
    {
        private enum PickUpType
        {
            Weapon,
            Ammo
        }

        [SerializeField] private PickUpType pickUpType;
        [SerializeField] private Item itemPrefab;

        private PlayerController character;

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Only colliders carrying a PlayerController count; the last one to enter or leave is
            // stored for Pickup.
            if (other.gameObject.GetComponent<PlayerController>())
            {
                character = other.gameObject.GetComponent<PlayerController>();
                character.InteractableController.SetCurrentInteractable(this);
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.gameObject.GetComponent<PlayerController>())
            {
                character = other.gameObject.GetComponent<PlayerController>();
                character.InteractableController.UnsetCurrentInteractable();
            }
        }

        private void Pickup()
        {
            switch (pickUpType)
            {
                case PickUpType.Weapon:
                    // itemPrefab must be a Weapon or the cast throws; only the Weapon type does
                    // anything here.
                    character.Inventory.EquipWeapon((Weapon)itemPrefab);
                    break;
            }
        }

        public void Interact(string action)
        {
            Pickup();
            Destroy(gameObject);
        }

        public bool CanInteract(string action)
        {
            // Interaction is always allowed, whatever the action string.
            return true;
        }

        public string GetActionDescription(string action)
        {
            return "Подобрать предмет";
        }
    }
}
