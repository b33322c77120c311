/*
 * Plays the walking animation for the case without rifle or pistol, the case IsNoRiflePistolAnim
 * reports. On each update the weapon check redirects to rifle or pistol walking if the animation
 * has changed. After that, zero movement input goes to idling and running input goes to the plain
 * running state.
 */
using Characters.Interfaces;
using Common.Animation;

namespace Characters.StateMachine.AnimStates
{
    public class WalkingAnimationState : BaseAnimationState
    {
        public WalkingAnimationState(IStateSwitcher stateSwitcher, StateMachineData data, IMovableEntity character, IConfigService configService, bool isHumanInput) 
            : base(stateSwitcher, data, character, configService, isHumanInput)
        {
        }

        public override void Enter()
        {
            base.Enter();
            // Checked before the views start, so a weapon animation already active at entry
            // redirects to the matching walking variant.
            CheckWeaponType();
            
            foreach (var view in Views)
            {
                view.StartWalking();
            }
        }

        public override void Exit()
        {
            base.Exit();
            
            foreach (var view in Views)
            {
                view.StopWalking();
            }
        }

        public override void Update()
        {
            base.Update();
            CheckWeaponType();
            
            if (IsMovementInputZero())
            {
                // Zero input returns to the plain idle state, whose own check sends a rifle
                // animation on to rifle idle.
                StateSwitcher.SwitchState<IdlingAnimationState>();
            }

            if (IsRunning())
            {
                // Speeding up keeps the no-weapon variant; the running state applies its own
                // weapon check on entry.
                StateSwitcher.SwitchState<RunningAnimationState>();
            }
        }

        /// <summary>
        /// Leaves early for the no-rifle-pistol case; rifle is tested before pistol.
        /// </summary>
        private void CheckWeaponType()
        {
            if (IsNoRiflePistolAnim())
            {
                return;
            }
            
            if (IsRifleAnim())
            {
                StateSwitcher.SwitchState<WalkingRifleAnimationState>();
            }

            if (IsPistolAnim())
            {
                StateSwitcher.SwitchState<WalkingPistolAnimationState>();
            }
        }
    }
}
