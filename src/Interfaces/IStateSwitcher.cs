/*
 * Switches to an animation state chosen by type parameter T.
 */
namespace Interfaces
{
    public interface IStateSwitcher
    {
        public void SwitchState<T>() where T : IAnimationState;
    }
}
