namespace Configs
{
    /// <summary>
    /// The "enemy_config" RPC data.
    /// </summary>
    public class EnemyConfig
    {
        public float EnemyHumanWalkingSpeed;
    }
}
