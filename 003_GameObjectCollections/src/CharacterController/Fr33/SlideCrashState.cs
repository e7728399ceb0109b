/*
 * Plays a crash reaction after a slide: entry starts the hit animation over an idle background and
 * freezes then unfreezes the body. The state ends only when the crash animation's callback runs
 * OnCrashFinished, handing control to IdleState. Every frame runs the falling check, and all
 * button presses are ignored.
 */
using Base3DWrappers;

using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;

using MadMan3DPhysics;
using MadMan3DPhysics.Primitives;

using Utilities;

namespace GameObjectCollections.CharacterController.Fr33
{
    public class SlideCrashState : Fr33BaseState
    {
        public new static Fr33BaseState Instance;
        AnimationTimeDelegateF CrashFinishedDel;
        protected AnimationInfo CrashAni;
        protected AnimationInfo IdleAni;
        public SlideCrashState(GameInstance GameInstance, GameCharacter Character) : base(GameInstance, Character, "SlideCrash") { }
        protected override void SetInstance(Fr33BaseState Value) { Instance = Value; }
        public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
            // OnCrashFinished, reached through this callback, is the only place this state sets
            // IdleState.
            Character.CharacterNode.LoadForegroundAnimation(CrashAni, 0f, 0.1f, CrashFinishedDel, float.MaxValue);
            Character.CharacterNode.LoadBackgroundAnimation(IdleAni, 0f, false);
            (((GamePhysicsEntity)Character.CharacterNode).PhysicsBody as RigidBody).Freeze();
            (((GamePhysicsEntity)Character.CharacterNode).PhysicsBody as RigidBody).UnFreeze();
        }
        public override void OnStateExit() { base.OnStateExit(); }
        void OnCrashFinished() { stateTransition = IdleState.Instance; stateFinished = true; }
        public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
            FallingCheck();
        }
        protected override void SetInitialValues()
        {
            base.SetInitialValues();
            CrashAni = new AnimationInfo(new EntityNameStruct("slide_45_hit", "fr33_test\\Used"), 0.2f, 0.5f, 1f);
            IdleAni = new AnimationInfo(new EntityNameStruct("idle_0", "fr33_test\\Used"), 0f, 0f, 1f);
            CrashFinishedDel = new AnimationTimeDelegateF(OnCrashFinished);
        }
        /// <summary>
        /// Overrides with no body and no base call, so no button, including those the base would
        /// handle, interrupts the crash.
        /// </summary>
        public override void ButtonDown(UserInputButtons Button) { }
    }
}
