/*
 * Moves a character hand over hand along a ceiling. On entry it reverses the body's vertical
 * gravity and starts a looping animation; on exit it puts back the value captured on entry. Each
 * frame it turns stick input into a horizontal force. It goes to the grab state when input stops.
 * It goes to falling when the character leaves a ceiling-hang volume, when it stays off the
 * ceiling past a grace period, or when A is pressed. Transitions are reported through
 * stateTransition and stateFinished for the base state machinery.
 */
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using Utilities;
using Base3DWrappers;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using GameObjectCollections.InteractiveObjects;

namespace GameObjectCollections.CharacterController.Fr33
{
    public class CeilingWalkState : Fr33BaseState
    {
        /// <summary>
        /// Other states switch to this one through this shared reference, assigned via SetInstance.
        /// </summary>
        public static Fr33BaseState Instance;

        protected AnimationInfo CeilingWalkAni;
        protected float WalkSpeed;        

        Vector3Class GoalVelocity = Vector3Class.Create();

        float GravityMagnitude;        

        float OffCeilingTimer;
        float MaxOffCeilingTime;

        public CeilingWalkState(GameInstance GameInstance, GameCharacter Character)
            : base(GameInstance, Character, "CeilingWalk")
        {
        }

        protected override void SetInstance(Fr33BaseState Value)
        {
            Instance = Value;
        }

        public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R,
            float LTrigger, float RTrigger)
        {
            base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            // Only the Y component is kept, and the vector becomes (0, -Y, 0); e.g. gravity (0,
            // -9.8, 0) becomes (0, 9.8, 0).
            Character.CharacterNode.PhysicsBody.GetGravityVector(tempV);
            GravityMagnitude = tempV.Y;
            tempV.SetValue(0, -GravityMagnitude, 0);
            Character.CharacterNode.PhysicsBody.SetGravityVector(tempV);

            Character.CharacterNode.LoadBackgroundAnimation(CeilingWalkAni, .1f, true);

            // The timer starts full so the grace period already applies on the first frame.
            OffCeilingTimer = MaxOffCeilingTime;
        }

        public override void OnStateExit()
        {
            base.OnStateExit();

            // Rebuilds gravity from the Y value captured on entry.
            tempV.SetValue(0, GravityMagnitude, 0);
            Character.CharacterNode.PhysicsBody.SetGravityVector(tempV);
        }

        public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R,
            float LTrigger, float RTrigger)
        {
            base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);                                    

            Rotation.GetGoalDirection(
                GameInstance.RenderController.Camera.DirectionVector,
                AnalogStick_L, Character.CharacterNode.PhysicsBody.XZConstraint, AStickMinFilter,
                GoalVelocity, false);
            
            // With no usable stick direction, the character hangs still in the grab state.
            if (GoalVelocity.IsEmpty())
            {
                stateTransition = CeilingGrabState.Instance;
                stateFinished = true;
                return;
            }
            
            Character.CharacterNode.SetFacingDirection_AniThread(GoalVelocity);

            // Gravity here is the reversed value set on entry, so no negation is needed for a
            // positive scale. WalkState gets the same sign by negating normal gravity. E.g.
            // WalkSpeed 5, mass 2 and Y 9.8 scale the goal X and Z by 98.
            Character.CharacterNode.PhysicsBody.GetGravityVector(tempV);
            float gravity = WalkSpeed
                    * Character.CharacterNode.PhysicsBody.Mass * tempV.Y;
            GoalVelocity.X *= gravity;
            GoalVelocity.Z *= gravity;
            GoalVelocity.Y = 0;
            Character.CharacterNode.PhysicsBody.AddForce(GoalVelocity);

            // Leaving the ceiling-hang volume drops the character at once, with no grace period.
            if (!Fr33Character.IsInIV(InteractiveVolume.InteractiveVolumeTypes.CeilingHang))
            {
                stateTransition = FallingState.Instance;
                stateFinished = true;
                return;
            }

            // A short loss of contact is tolerated: the timer counts down only while off the
            // ceiling and refills on contact, so the fall comes after just over 0.2 s without
            // contact.
            if (!Fr33Character.IsAgainstCeiling)
            {
                OffCeilingTimer -= SecondsElapsed;
                if (OffCeilingTimer < 0)
                {
                    stateTransition = FallingState.Instance;
                    stateFinished = true;
                    return;
                }
            }
            else
            {
                OffCeilingTimer = MaxOffCeilingTime;
            }
        }

        public override void ButtonDown(UserInputButtons Button)
        {
            switch (Button)
            {
                case UserInputButtons.A:
                    {
                        stateTransition = FallingState.Instance;
                        stateFinished = true;
                        break;
                    }
            }
        }

        protected override void SetInitialValues()
        {
            base.SetInitialValues();

            // The value is in seconds, because the timer is reduced by SecondsElapsed.
            MaxOffCeilingTime = .2f;

            WalkSpeed = 5f;

            CeilingWalkAni
                = new AnimationInfo(new GameObjects.EntityNameStruct(
                    "jump_up_handoverhand_loop", "fr33_test\\Used"), 0, 0, 1.0f);
        }
    }
}
