/*
 * Movement contract with separate input-handling and movement steps.
 */
using Characters;

namespace Interfaces
{
    public interface IMovementController
    {
        public void HandleInput();
        public void Move();
    }
}
