/*
 * Follows a slide for the Fr33 character. On entry it plays the slide_center clip once with a
 * finish callback and fixes a horizontal goal velocity. Animate reapplies that goal every frame,
 * and when the clip ends the state moves to WalkState with PreserveRunLevel set.
 */
namespace GameObjectCollections.CharacterController.Fr33
{
    public class PostSlideState : Fr33BaseState
    {
        public static Fr33BaseState Instance;

        private GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller.AnimationTimeDelegateF OnSlideFinishedDel;

        protected GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo PostSlideAni;
        /// <summary>
        /// Created once and overwritten on each entry; it holds the horizontal goal velocity that
        /// Animate reapplies.
        /// </summary>
        private Base3DWrappers.Vector3Class GoalVelocity = Base3DWrappers.Vector3Class.Create();


        public PostSlideState(GameObjects.GameInstance GameInstance, GameCharacter Character)
            : base(GameInstance, Character, "PostSlide")
        {
        }

        protected override void SetInstance(Fr33BaseState Value)
        {
            Instance = Value;
        }

        public override void OnStateEnter(Base3DWrappers.Vector2Class AnalogStick_L, Base3DWrappers.Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            Character.CharacterNode.LoadForegroundAnimation(PostSlideAni, 0, 0.2f, OnSlideFinishedDel);

            // GoalVelocity briefly holds the current velocity, and its Y is then zeroed so only
            // horizontal speed is measured.
            Character.CharacterNode.GetVelocity(GoalVelocity);
            GoalVelocity.Y = 0;

            float Length;
            Base3DWrappers.Vector3Class.Length(GoalVelocity, out Length);

            // The vector is then overwritten by the facing direction and scaled by the horizontal
            // speed, turning the motion toward where the character faces; a velocity of (3, -2, 4)
            // gives speed 5, and facing (0, 0, 1) yields a goal of (0, 0, 5).
            Character.CharacterNode.GetFacingDirection(GoalVelocity);
            GoalVelocity.SetAs_Multiply(GoalVelocity, ref Length);
        }

        protected void OnSlideFinished()
        {
            stateTransition = WalkState.Instance;
            WalkState.PreserveRunLevel = true;
            stateFinished = true;
        }

        public override void Animate(float SecondsElapsed, Base3DWrappers.Vector2Class AnalogStick_L, Base3DWrappers.Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            // Reapplied every frame so the character keeps the entry speed and direction until the
            // clip's callback ends the state.
            Character.SetGoalVelocityXZ(GoalVelocity, 1);
        }

        protected override void SetInitialValues()
        {
            base.SetInitialValues();

            PostSlideAni = new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo(new GameObjects.EntityNameStruct("slide_center", "fr33_test\\Used"), 1.4f, 0.2f);
            OnSlideFinishedDel = new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller.AnimationTimeDelegateF(OnSlideFinished);

        }
        /// <summary>
        /// Unlike DiveCrashState, input goes to ButtonDownStd, so standard button handling stays
        /// active during the slide-out.
        /// </summary>
        public override void ButtonDown(UserInputButtons Button)
        {
            ButtonDownStd(Button);
        }
    }
}
