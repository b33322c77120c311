namespace Configs
{
    /// <summary>
    /// The "player_config" RPC data.
    /// </summary>
    public class PlayerConfig
    {
        public float PlayerWalkingSpeed;
        public float PlayerRunningSpeed;
    }
}
