// The host's manual test scene TestStartup (not a Unity scene).
namespace Host
{
    public static partial class Scenes
    {
        private static void TestStartup()
        {
        }
    }
}
