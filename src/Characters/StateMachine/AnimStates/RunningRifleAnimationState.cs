/*
 * Plays the rifle running animation on every view and re-checks the weapon animation on each
 * update before acting on movement input. If the rifle animation is gone it switches to pistol
 * running or plain running. Otherwise zero movement input leads to rifle idling and leaving the
 * run leads to rifle walking, so every movement transition made here keeps the rifle variant.
 */
using Characters.Interfaces;
using Common.Animation;

namespace Characters.StateMachine.AnimStates
{
    public class RunningRifleAnimationState : BaseAnimationState
    {
        public RunningRifleAnimationState(IStateSwitcher stateSwitcher, StateMachineData data, IMovableEntity character, IConfigService configService, bool isHumanInput) 
            : base(stateSwitcher, data, character, configService, isHumanInput)
        {
        }

        public override void Enter()
        {
            base.Enter();
            // Entry also runs the check, so arriving without a rifle animation redirects to pistol
            // or plain running.
            CheckWeaponType();
            
            foreach (var view in Views)
            {
                view.StartRunningRifle();
            }
        }

        public override void Exit()
        {
            base.Exit();
            
            foreach (var view in Views)
            {
                view.StopRunningRifle();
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
                // Unlike the plain and pistol running states, zero input here goes to the rifle
                // idle state, because a rifle-specific idle exists.
                StateSwitcher.SwitchState<IdlingRifleAnimationState>();
            }
            
            if (!IsRunning())
            {
                // Slowing down stays in the rifle variant.
                StateSwitcher.SwitchState<WalkingRifleAnimationState>();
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
                StateSwitcher.SwitchState<RunningPistolAnimationState>();
            }

            if (IsNoRiflePistolAnim())
            {
                StateSwitcher.SwitchState<RunningAnimationState>();
            }
        }
    }
}
