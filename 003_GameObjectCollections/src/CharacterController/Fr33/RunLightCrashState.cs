/*
 * Short crash state for the Fr33 character. On entry it plays a wall-hit clip in the foreground
 * over an idle background, and it ignores input until the clip's finish callback picks IdleState.
 * It still runs FallingCheck every frame, so leaving the ground while falling fast replaces the
 * idle transition with falling.
 */
using Base3DWrappers;
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjectCollections.CharacterController.Fr33;
using MadMan3DPhysics;

namespace GameObjectCollections.CharacterController.Fr33
{
    public class RunLightCrashState : Fr33BaseState
    {
        public static Fr33BaseState Instance;
        protected AnimationInfo CrashAni;
        protected AnimationInfo IdleAni;
        /// <summary>
        /// Created in SetInitialValues, which the base constructor runs, so it exists before any
        /// OnStateEnter passes it to the animation.
        /// </summary>
        private GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller.AnimationTimeDelegateF CrashFinishedDel;

        public RunLightCrashState(GameInstance GameInstance, GameCharacter Character) : base(GameInstance, Character, "RunLightCrash")
        {
        }

        protected override void SetInstance(Fr33BaseState Value)
        {
            Instance = Value;
        }

        public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            Character.CharacterNode.LoadForegroundAnimation(CrashAni, 0, 0.1f, CrashFinishedDel, float.MaxValue);
            Character.CharacterNode.LoadBackgroundAnimation(IdleAni, 0, false);

            ((RigidBody)Character.CharacterNode.PhysicsBody).Freeze();
            ((RigidBody)Character.CharacterNode.PhysicsBody).UnFreeze();
        }

        public override void OnStateExit()
        {
            base.OnStateExit();
        }

        /// <summary>
        /// Animation finish callback; the switch happens when the state machine next reads
        /// StateFinished.
        /// </summary>
        private void OnCrashFinished()
        {
            stateTransition = IdleState.Instance;
            stateFinished = true;
        }

        public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            FallingCheck(); // Transfer to falling if necessary
        }
        protected override void SetInitialValues()
        {
            base.SetInitialValues();

            CrashAni = new AnimationInfo(new EntityNameStruct("run_light_hit_wall", "fr33_test\\Used"), 0.7f, 0, 1);
            IdleAni = new AnimationInfo(new EntityNameStruct("idle_0", "fr33_test\\Used"), .0f, 0f, 1f);
            // Assigned once and reused, so each entry passes the same delegate object.
            CrashFinishedDel = OnCrashFinished;
        }

        /// <summary>
        /// Empty and without a base call, so jump, hurdle, slide and dive input cannot interrupt
        /// the crash.
        /// </summary>
        public override void ButtonDown(UserInputButtons Button)
        {
        }
    }
}
