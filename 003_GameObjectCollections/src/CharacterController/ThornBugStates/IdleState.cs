/*
 * Idle behaviour for the thorn bug character, with next states looked up in the indexed States
 * table. Each frame it turns the left stick into a camera-relative goal direction. A non-empty
 * direction ends the state toward TurnState or WalkState; otherwise the character is held still
 * horizontally, and also vertically when on the ground.
 */
namespace GameObjectCollections.CharacterController.ThornBugStates
{
    public class IdleState : BaseState
    {

        /// <summary>
        /// Index of this state in States; the StateIndex override returns it, so every instance
        /// reports the shared value.
        /// </summary>
        public static int StateIndex_Static;
        public override int StateIndex { get { return StateIndex_Static; } }

        private GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo IdleAni;

        public IdleState(GameObjects.GameInstance GameInstance, GameCharacter Character)
            : base(GameInstance, Character, "Idle")
        {
        }

        public override void OnStateEnter(Base3DWrappers.Vector2Class AnalogStick_L, Base3DWrappers.Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            Character.CharacterNode.LoadBackgroundAnimation(IdleAni, 0.2f, true);
        }

        public override void OnStateExit()
        {
            base.OnStateExit();
        }

        /// <summary>
        /// Empty, so button presses are ignored while idle.
        /// </summary>
        public override void ButtonDown(UserInputButtons Button)
        {

        }

        public override void Animate(float SecondsElapsed, Base3DWrappers.Vector2Class AnalogStick_L, Base3DWrappers.Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            Utilities.Rotation.GetGoalDirection(GameInstance.RenderController.Camera.DirectionVector, AnalogStick_L, Character.CharacterNode.PhysicsBody.XZConstraint, AStickMinFilter, tempV, true);

            float dot;

            if (!tempV.IsEmpty())
            {
                Base3DWrappers.Vector3Class.Dot(tempV, Character.CharacterNode.FacingDirection, out dot);

                // A negative dot product means the stick points more than 90 degrees away from the
                // facing direction, so turning is chosen; zero or positive goes straight to
                // walking.
                if (dot < 0) stateTransition = States[TurnState.StateIndex_Static];
                else stateTransition = States[WalkState.StateIndex_Static];

                stateFinished = true;
            }
            else
            {
                // The vertical goal is zeroed only on the ground, so falling continues while
                // airborne.
                if (BugCharacter.isOnGround) Character.SetGoalVelocityY(0, 1);

                // tempV is reused as the zero vector; its empty goal direction is not needed again
                // in this branch.
                tempV.SetValue(0, 0, 0);
                Character.SetGoalVelocityXZ(tempV, 1);
            }
        }

        protected override void SetInitialValues()
        {
            base.SetInitialValues();

            IdleAni = new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo(new GameObjects.EntityNameStruct("idle", "thornbug2"));

            // The clip is loaded into memory during setup rather than on first entry.
            BugCharacter.CharacterNode.LoadAnimationIntoMemory(IdleAni.Animation);
        }
    }
}
