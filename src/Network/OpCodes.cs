namespace Network
{
    /// <summary>
    /// Operation codes for real-time communication between client and server.
    /// Maps to Nakama server protocol (see server/main.ts)
    /// 
    /// Server sends:
    /// - PLAYER_JOINED (10): 13-byte binary - Player joined the match
    /// - PLAYER_LEFT (11): JSON - Player left the match
    /// - GAME_STATE_CHANGED (20): JSON - Match state updated
    /// - MATCH_STARTED (30): JSON {"type":"match_started","match_id":"...","message":"..."}
    /// - DELTA_UPDATE (12): Binary - Position and health data of all players (20 bytes per player)
    /// 
    /// Client sends:
    /// - CLIENT_INPUT (100): JSON - Client input data
    /// </summary>
    public static class OpCodes
    {
        // ========== Output OpCodes (from server to client) ==========
        
        /// <summary>NPC state update (position, health, animation)</summary>
        public const int NPC_STATE_UPDATE = 1;
        
        /// <summary>NPC attack event</summary>
        public const int NPC_ATTACK = 2;
        
        /// <summary>NPC death event</summary>
        public const int NPC_DEATH = 3;
        
        /// <summary>Player joined the match</summary>
        public const int PLAYER_JOINED = 10;
        
        /// <summary>Player left the match</summary>
        public const int PLAYER_LEFT = 11;
        
        /// <summary>Delta compressed player update (binary)</summary>
        public const int DELTA_UPDATE = 12;
        
        /// <summary>Player attacked</summary>
        public const int PLAYER_ATTACKED = 13;
        
        /// <summary>Player death event</summary>
        public const int PLAYER_DIED = 14;
        
        /// <summary>Game state changed (day/night cycle, weather, etc.)</summary>
        public const int GAME_STATE_CHANGED = 20;
        
        /// <summary>Item spawned in the world</summary>
        public const int ITEM_SPAWNED = 21;
        
        /// <summary>Item picked up by player</summary>
        public const int ITEM_PICKED_UP = 22;
        
        /// <summary>World snapshot (full state sync)</summary>
        public const int WORLD_SNAPSHOT = 23;
        
        /// <summary>Match started event</summary>
        public const int MATCH_STARTED = 30;
        
        /// <summary>Match ended event</summary>
        public const int MATCH_ENDED = 31;
        
        /// <summary>Server broadcast message</summary>
        public const int SERVER_MESSAGE = 32;
        
        /// <summary>Container contents event (JSON): server → client</summary>
        public const int CONTAINER_CONTENTS = 24;
        
        /// <summary>Container updated event (JSON): server → client (for updating lootee in authority)</summary>
        public const int CONTAINER_UPDATED = 25;
        
        // ========== Input OpCodes (from client to server) ==========
        
        /// <summary>Client movement and action input (JSON)</summary>
        public const int CLIENT_INPUT = 100;
        
        /// <summary>Client attack action (JSON)</summary>
        public const int CLIENT_ATTACK = 101;
        
        /// <summary>Client interaction (JSON)</summary>
        public const int CLIENT_INTERACT = 102;
        
        /// <summary>Client pickup item (Protobuf)</summary>
        public const int CLIENT_PICKUP_ITEM = 110;
        
        /// <summary>Client use item (Protobuf)</summary>
        public const int CLIENT_USE_ITEM = 111;
        
        /// <summary>Client chat message (Protobuf)</summary>
        public const int CLIENT_CHAT_MESSAGE = 120;
    }
}
