namespace Models
{
    /// <summary>
    /// Match-state op codes of the loot-container messages (the Network.OpCodes values 24, 25, 102, 110).
    /// </summary>
    public enum MatchCommand : long
    {
        MSG_CONTAINER_CONTENTS = Network.OpCodes.CONTAINER_CONTENTS,
        MSG_CONTAINER_UPDATE = Network.OpCodes.CONTAINER_UPDATED,
        MSG_INTERACT_OBJECT = Network.OpCodes.CLIENT_INTERACT,
        MSG_PICKUP_ITEM = Network.OpCodes.CLIENT_PICKUP_ITEM
    }

    /// <summary>Sent with MSG_INTERACT_OBJECT: open a container.</summary>
    public class InteractRequest
    {
        public string container_id;
    }

    /// <summary>Sent with MSG_PICKUP_ITEM: take one loot item from a container.</summary>
    public class PickupRequest
    {
        public string container_id;
        public string loot_item_id;
    }

    /// <summary>Received with MSG_CONTAINER_CONTENTS.</summary>
    public class ContainerContents
    {
        public string container_id;
        public bool is_locked;
        public string required_key;
        public ContainerLootItem[] items;
    }

    public class ContainerLootItem
    {
        public string id;
        public string item_slug;
        public int quantity;
    }

    /// <summary>Received with MSG_CONTAINER_UPDATE: this loot item was taken.</summary>
    public class ContainerUpdate
    {
        public string container_id;
        public string loot_item_id;
    }
}
