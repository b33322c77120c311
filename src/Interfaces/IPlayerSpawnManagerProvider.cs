/*
 * Supplies a PlayerSpawnManager, with IsAvailable reporting whether one can be fetched.
 */
using Network;

namespace Interfaces
{
    public interface IPlayerSpawnManagerProvider
    {
        PlayerSpawnManager Get();
        bool IsAvailable();
    }
}
