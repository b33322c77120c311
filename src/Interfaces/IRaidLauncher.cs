using System;
using System.Threading.Tasks;

namespace Interfaces
{
    /// <summary>
    /// Lets any UI elements (e.g., CampfireTrigger) initiate a raid join flow
    /// without being hard-wired to a specific map name or network manager.
    /// </summary>
    public interface IRaidLauncher
    {
        /// <summary>
        /// onStatus is optional, so implementations must allow it to be null before reporting
        /// progress through it.
        /// </summary>
        Task<bool> LaunchRaidAsync(string locationSlug, Action<string> onStatus = null);
    }
}
