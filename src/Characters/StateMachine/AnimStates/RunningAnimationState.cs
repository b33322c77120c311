/*
 * Plays the running animation for the case without rifle or pistol, the case IsNoRiflePistolAnim
 * reports. On each update it first redirects to the rifle or pistol running state if the weapon
 * animation has changed. It then falls back to idling on zero movement input, or to walking when
 * running stops.
 */
using Characters.Interfaces;
using Common.Animation;

namespace Characters.StateMachine.AnimStates
{
    public class RunningAnimationState : BaseAnimationState
    {
        public RunningAnimationState(IStateSwitcher stateSwitcher, StateMachineData data, IMovableEntity character, IConfigService configService, bool isHumanInput) 
            : base(stateSwitcher, data, character, configService, isHumanInput)
        {
        }

        public override void Enter()
        {
            base.Enter();
            // Running the check before the views start means a weapon animation already active at
            // entry redirects to the matching running variant.
            CheckWeaponType();
            
            foreach (var view in Views)
            {
                view.StartRunning();
            }
        }

        public override void Exit()
        {
            base.Exit();
            
            foreach (var view in Views)
            {
                view.StopRunning();
            }
        }

        public override void Update()
        {
            base.Update();
            CheckWeaponType();
            
            // Zero input leads to the plain idle state, whose own entry check sends a rifle
            // animation on to rifle idle.
            if (IsMovementInputZero())
            {
                StateSwitcher.SwitchState<IdlingAnimationState>();
            }
            
            // Slowing to walking keeps the no-weapon variant; the walking state re-checks the
            // weapon on entry.
            if (!IsRunning())
            {
                StateSwitcher.SwitchState<WalkingAnimationState>();
            }
        }

        /// <summary>
        /// Leaves early for the no-rifle-pistol case; otherwise the rifle test comes before the
        /// pistol test.
        /// </summary>
        private void CheckWeaponType()
        {
            if (IsNoRiflePistolAnim())
            {
                return;
            }
            
            if (IsRifleAnim())
            {
                StateSwitcher.SwitchState<RunningRifleAnimationState>();
            }

            if (IsPistolAnim())
            {
                StateSwitcher.SwitchState<RunningPistolAnimationState>();
            }
        }
    }
}
