// The host's raid scenes: Raid, RaidOffline, Field and LocationSelect (not Unity scenes).
namespace Host
{
    public static partial class Scenes
    {
        private static void Raid()
        {
        }

        private static void RaidOffline()
        {
        }

        private static void Field()
        {
        }

        private static void LocationSelect()
        {
        }
    }
}
