using System.Collections.Generic;

namespace Configs
{
    /// <summary>
    /// The "some_config" RPC data.
    /// </summary>
    public class GameConfig
    {
        public bool SomeBoolValue;
        public int SomeIntValue;
        public string SomeStringValue;
        public List<ConfigItem> SomeList = new List<ConfigItem>();
    }

    /// <summary>
    /// One priced reward entry of <see cref="GameConfig.SomeList"/>.
    /// </summary>
    public class ConfigItem
    {
        public string Id;
        public int Price;
        public string PriceType;
        public int RewardCount;
        public string RewardType;
    }
}
