/*
 * Plays the idle animation on every view for every case except rifle, pistol included, since no
 * pistol idle state exists. On each update it decides which movement state comes next from the
 * input and the weapon animation in use. A rifle animation hands control to the rifle idle state,
 * both on entry and on every update. Otherwise nonzero movement input picks running or walking,
 * each in its pistol or plain variant, and zero input keeps this state.
 */
using Characters.Interfaces;
using Common.Animation;

namespace Characters.StateMachine.AnimStates
{
    public class IdlingAnimationState : BaseAnimationState
    {
        public IdlingAnimationState(IStateSwitcher stateSwitcher, StateMachineData data, IMovableEntity character, IConfigService configService, bool isHumanInput) 
            : base(stateSwitcher, data, character, configService, isHumanInput)
        {
        }

        public override void Enter()
        {
            base.Enter();
            // Checked on entry as well as in Update, so entering with a rifle animation already
            // active redirects to the rifle idle state at once.
            CheckWeaponType();
            
            foreach (var view in Views)
            {
                view.StartIdling();
            }
        }

        public override void Exit()
        {
            base.Exit();
            
            foreach (var view in Views)
            {
                view.StopIdling();
            }
        }

        public override void Update()
        {
            base.Update();
            CheckWeaponType();
            
            // With no movement input the character stays idle; pistol animations also remain here.
            if (IsMovementInputZero())
            {
                return;
            }
            
            // Running versus walking is chosen first, then the pistol test picks the variant,
            // giving four possible targets.
            if (IsRunning())
            {
                if (IsPistolAnim()) 
                {
                    StateSwitcher.SwitchState<RunningPistolAnimationState>();
                }
                else 
                {
                    StateSwitcher.SwitchState<RunningAnimationState>();
                }
            }
            else
            {
                if (IsPistolAnim())
                {
                    StateSwitcher.SwitchState<WalkingPistolAnimationState>();
                }
                else 
                {
                    StateSwitcher.SwitchState<WalkingAnimationState>();
                }
            }
        }

        /// <summary>
        /// Only the rifle case leaves; pistol and no-weapon animations both stay in this state.
        /// </summary>
        private void CheckWeaponType()
        {
            if (IsRifleAnim())
            {
                StateSwitcher.SwitchState<IdlingRifleAnimationState>();
            }
        }

    }
}
