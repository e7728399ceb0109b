/*
 * Plays a run-stop clip for the Fr33 character over an idle background clip and moves to IdleState
 * when the stop clip's end callback fires. Capsule physics is switched on at entry and the box
 * hull is set back at exit, so the two calls stay paired for the life of the state. Animate adds
 * nothing beyond the base. Button presses go straight to ButtonDownStd without calling
 * base.ButtonDown.
 */
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
using MadMan3DPhysics;
using Utilities;
using Base3DWrappers;
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;

namespace GameObjectCollections.CharacterController.Fr33
{
    public class StopRunState : Fr33BaseState
    {
        public static Fr33BaseState Instance;
        protected override void SetInstance(Fr33BaseState Value)
        {
            Instance = Value;
        }

        public StopRunState(GameInstance GameInstance, GameCharacter Character)
            : base(GameInstance, Character, "StopRun")
        { }

        //animation and transition variables
        AnimationTimeDelegateF OnStopFinishedDel;

        protected AnimationInfo StopRunAni,
            IdleAni;

        public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            this.Character.CharacterNode.LoadForegroundAnimation(this.StopRunAni, 0, 0.2f, OnStopFinishedDel);
            this.Character.CharacterNode.LoadBackgroundAnimation(this.IdleAni, 0, false);

            Fr33Character.SetCapsulePhysics();
        }

        public override void OnStateExit()
        {
            base.OnStateExit();
            Fr33Character.SetBoxHullPhysics();
        }

        protected void OnStopFinished()
        {
            // The stop clip's end callback is the only transition this class sets itself.
            this.stateTransition = IdleState.Instance;
            this.stateFinished = true;
        }

        public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
        }

        protected override void SetInitialValues()
        {
            base.SetInitialValues();
            this.StopRunAni = new AnimationInfo(
                new EntityNameStruct("run_stop", "fr33_test\\Used"), 1f, 1.1f, 1f
                );

            this.IdleAni = new AnimationInfo(
                new EntityNameStruct("idle_0", "fr33_test\\Used"), 0f, 0f, 1f
                );

            // The delegate must exist before OnStateEnter passes it to LoadForegroundAnimation.
            OnStopFinishedDel = this.OnStopFinished;
            
        }

        public override void ButtonDown(UserInputButtons Button)
        {
            ButtonDownStd(Button);
        }
    }
}
