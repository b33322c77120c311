/*
 * Plays the pistol running animation on every view and keeps the state in step with the weapon
 * animation and movement input. On each update, if the pistol animation no longer applies, the
 * weapon check moves to rifle running or plain running. With the pistol still active, zero
 * movement input goes to the plain idle state, which also covers pistol idling, and leaving the
 * run goes to pistol walking.
 */
using Characters.Interfaces;
using Common.Animation;

namespace Characters.StateMachine.AnimStates
{
    public class RunningPistolAnimationState : BaseAnimationState
    {
        public RunningPistolAnimationState(IStateSwitcher stateSwitcher, StateMachineData data, IMovableEntity character, IConfigService configService, bool isHumanInput) 
            : base(stateSwitcher, data, character, configService, isHumanInput)
        {
        }

        public override void Enter()
        {
            base.Enter();
            // Entry also runs the check, so arriving here without a pistol animation redirects to
            // the matching running variant.
            CheckWeaponType();
            
            foreach (var view in Views)
            {
                view.StartRunningPistol();
            }
        }

        public override void Exit()
        {
            base.Exit();
            
            foreach (var view in Views)
            {
                view.StopRunningPistol();
            }
        }

        public override void Update()
        {
            base.Update();
            CheckWeaponType();
            // Once the weapon check has switched away, the checks below no longer apply.
            if (!IsPistolAnim()) return;
            
            // No pistol idle state exists, so zero input returns to the shared plain idle state.
            if (IsMovementInputZero())
            {
                StateSwitcher.SwitchState<IdlingAnimationState>();
            }
            
            if (!IsRunning())
            {
                // Slowing down stays in the pistol variant.
                StateSwitcher.SwitchState<WalkingPistolAnimationState>();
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
                StateSwitcher.SwitchState<RunningRifleAnimationState>();
            }

            if (IsNoRiflePistolAnim())
            {
                StateSwitcher.SwitchState<RunningAnimationState>();
            }
        }
    }
}
