/*
 * Plays the pistol walking animation on every view and re-checks the weapon animation on each
 * update before acting on movement input. If the pistol animation is gone it switches to rifle
 * walking or plain walking. With the pistol still active, zero input goes to the plain idle state,
 * which covers pistol idling, and running input goes to pistol running.
 */
using Characters.Interfaces;
using Common.Animation;

namespace Characters.StateMachine.AnimStates
{
    public class WalkingPistolAnimationState : BaseAnimationState
    {
        public WalkingPistolAnimationState(IStateSwitcher stateSwitcher, StateMachineData data, IMovableEntity character, IConfigService configService, bool isHumanInput) 
            : base(stateSwitcher, data, character, configService, isHumanInput)
        {
        }

        public override void Enter()
        {
            base.Enter();
            // Entry also runs the check, so arriving without a pistol animation redirects to the
            // matching walking variant.
            CheckWeaponType();

            foreach (var view in Views)
            {
                view.StartWalkingPistol();
            }
        }

        public override void Exit()
        {
            base.Exit();
            
            foreach (var view in Views)
            {
                view.StopWalkingPistol();
            }
        }
        
        public override void Update()
        {
            base.Update();
            CheckWeaponType();
            // Once the weapon check has switched away, the checks below no longer apply.
            if (!IsPistolAnim()) return;
            
            if (IsMovementInputZero())
            {
                // No pistol idle state exists, so zero input returns to the shared plain idle
                // state.
                StateSwitcher.SwitchState<IdlingAnimationState>();
            }

            if (IsRunning())
            {
                // Speeding up stays in the pistol variant.
                StateSwitcher.SwitchState<RunningPistolAnimationState>();
            }
        }
        
        /// <summary>
        /// The pistol case returns at once; rifle is tested before the no-rifle-pistol case.
        /// </summary>
        private void CheckWeaponType()
        {
            if (IsPistolAnim())
            {
                return;
            }
            
            if (IsRifleAnim())
            {
                StateSwitcher.SwitchState<WalkingRifleAnimationState>();
            }
            
            if (IsNoRiflePistolAnim())
            {
                StateSwitcher.SwitchState<WalkingAnimationState>();
            }
        }
    }
}
