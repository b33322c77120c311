/*
 * Plays the rifle walking animation on every view and re-checks the weapon animation on each
 * update before handling movement input. If the rifle animation is gone it switches to pistol
 * walking or plain walking. Otherwise zero movement input leads to rifle idling and running input
 * leads to rifle running, so every movement transition made here keeps the rifle variant.
 */
using Characters.Interfaces;
using Common.Animation;

namespace Characters.StateMachine.AnimStates
{
    public class WalkingRifleAnimationState : BaseAnimationState
    {
        public WalkingRifleAnimationState(IStateSwitcher stateSwitcher, StateMachineData data, IMovableEntity character, IConfigService configService, bool isHumanInput) 
            : base(stateSwitcher, data, character, configService, isHumanInput)
        {
        }

        public override void Enter()
        {
            base.Enter();
            // Entry also runs the check, so arriving without a rifle animation redirects to pistol
            // or plain walking.
            CheckWeaponType();

            foreach (var view in Views)
            {
                view.StartWalkingRifle();
            }
        }

        public override void Exit()
        {
            base.Exit();
            
            foreach (var view in Views)
            {
                view.StopWalkingRifle();
            }
        }
        
        public override void Update()
        {
            base.Update();
            CheckWeaponType();
            // Once the weapon check has switched away, the checks below no longer apply.
            if (!IsRifleAnim()) return;
            
            if (IsMovementInputZero())
            {
                // Zero input goes to the rifle idle state rather than the plain one, because a
                // rifle-specific idle exists.
                StateSwitcher.SwitchState<IdlingRifleAnimationState>();
            }

            if (IsRunning())
            {
                // Speeding up stays in the rifle variant.
                StateSwitcher.SwitchState<RunningRifleAnimationState>();
            }
        }
        
        /// <summary>
        /// The rifle case keeps the state; pistol is tested before the no-rifle-pistol case.
        /// </summary>
        private void CheckWeaponType()
        {
            if (IsRifleAnim())
            {
                return;
            }
            
            if (IsPistolAnim())
            {
                StateSwitcher.SwitchState<WalkingPistolAnimationState>();
            }

            if (IsNoRiflePistolAnim())
            {
                StateSwitcher.SwitchState<WalkingAnimationState>();
            }
        }
    }
}
