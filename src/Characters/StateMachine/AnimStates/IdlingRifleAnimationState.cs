/*
 * Plays the rifle idle animation on every view, the rifle counterpart of the plain idle state. On
 * each update it returns to the plain idle state once the rifle animation no longer applies. While
 * the rifle animation holds, nonzero movement input moves to rifle running or rifle walking, and
 * zero input stays here.
 */
using Characters.Interfaces;
using Common.Animation;

namespace Characters.StateMachine.AnimStates
{
    public class IdlingRifleAnimationState : BaseAnimationState
    {
        public IdlingRifleAnimationState(IStateSwitcher stateSwitcher, StateMachineData data, IMovableEntity character, IConfigService configService, bool isHumanInput) 
            : base(stateSwitcher, data, character, configService, isHumanInput)
        {
        }

        public override void Enter()
        {
            base.Enter();
            // Checked on entry too, so arriving here without a rifle animation sends the machine
            // back to the plain idle state.
            CheckWeaponType();

            foreach (var view in Views)
            {
                view.StartIdlingRifle();
            }
        }

        public override void Exit()
        {
            base.Exit();
            
            foreach (var view in Views)
            {
                view.StopIdlingRifle();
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
                return;
            }
            
            // Only two targets here, because the guard above already fixes the rifle variant.
            if (IsRunning())
            {
                StateSwitcher.SwitchState<RunningRifleAnimationState>();
            }
            else
            {
                StateSwitcher.SwitchState<WalkingRifleAnimationState>();
            }
        }

        /// <summary>
        /// Pistol and no-weapon animations are not told apart here; both go to the plain idle
        /// state, which covers pistol idling as well.
        /// </summary>
        private void CheckWeaponType()
        {
            if (!IsRifleAnim())
            {
                StateSwitcher.SwitchState<IdlingAnimationState>();
            }
        }

    }
}
