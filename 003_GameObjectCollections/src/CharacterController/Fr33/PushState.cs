/*
 * Keeps the Fr33 character pushing against a wall. Each frame it turns the left stick into a
 * camera-relative goal direction, faces the character into the wall while the stick points into
 * it, and applies a continuous horizontal force along the stick direction. Releasing the stick
 * goes to IdleState at once. Pointing away from the wall or losing wall contact for longer than
 * MaxOffWallTime goes to WalkState. OffWallTimer is the only per-entry value and is refilled on
 * entry and on every frame the push is held.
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
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;

namespace GameObjectCollections.CharacterController.Fr33
{
    public class PushState : Fr33BaseState
    {
        public static Fr33BaseState Instance;
        protected override void SetInstance(Fr33BaseState Value)
        {
            Instance = Value;
        }

        public PushState(GameInstance GameInstance, GameCharacter Character)
            : base(GameInstance, Character, "Push")
        { }

        //per state variables
        float OffWallTimer;
        //animation and transition variables
        Vector3Class GoalVelocity = Vector3Class.Create();

        protected AnimationInfo PushAni;
        protected float MaxOffWallTime;

        public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
            this.Character.CharacterNode.LoadBackgroundAnimation(this.PushAni, 0.2f, true);

            // Each entry starts with the full off-wall grace period.
            this.OffWallTimer = this.MaxOffWallTime;
        }

        public override void OnStateExit()
        {
            base.OnStateExit();
        }

        public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            Rotation.GetGoalDirection(GameInstance.RenderController.Camera.DirectionVector,
                AnalogStick_L, this.Character.CharacterNode.PhysicsBody.XZConstraint, AStickMinFilter,
                GoalVelocity);

            // When GetGoalDirection leaves GoalVelocity empty, the push ends immediately with no
            // grace period.
            if (GoalVelocity.IsEmpty())
            {
                stateTransition = IdleState.Instance;
                stateFinished = true;
                return;
            }

            float angle;
            // If the stick direction and WallNormal are unit length, a dot product of -0.7 or less
            // means the stick points within about 45 degrees of straight into the wall.
            Vector3Class.Dot(GoalVelocity, Fr33Character.WallNormal, out angle);

            if (angle > -0.7f || !Fr33Character.IsAgainstWall)
            {
                // With MaxOffWallTime 0.3 at 60 frames per second, about 18 consecutive off-wall
                // frames are needed before WalkState; any frame back on the wall refills the
                // timer.
                OffWallTimer -= SecondsElapsed;
                if (OffWallTimer < 0)
                {
                    stateTransition = WalkState.Instance;
                    stateFinished = true;
                    return;
                }
            }
            else
            {
                OffWallTimer = MaxOffWallTime;
                // The character faces the reverse of the wall normal, that is, into the wall.
                this.tempV.SetValue(Fr33Character.WallNormal);
                this.tempV.Negate();
                Character.CharacterNode.SetFacingDirection_AniThread(tempV);
            }
            // The force below is applied in both branches, so the push goes on through the grace
            // period.
            this.Character.CharacterNode.PhysicsBody.GetGravityVector(tempV);
            // Force scales with friction, mass and gravity, so the push keeps pace with surface
            // drag. Gravity Y is negative, so it is negated to keep mag positive when friction is positive.
            float mag = this.Character.GroundFriction * 3f * this.Character.CharacterNode.PhysicsBody.Mass * -tempV.Y;
            // For example, friction 0.5, mass 2 and gravity Y -9.8 give mag 29.4, which scales the
            // stick direction's X and Z; Y is zeroed so the force stays horizontal.
            GoalVelocity.X *= mag; GoalVelocity.Z *= mag;
            GoalVelocity.Y = 0;
            Character.CharacterNode.PhysicsBody.AddForce(GoalVelocity, ForceTypes.Continous);
        }

        protected override void SetInitialValues()
        {
            base.SetInitialValues();
            this.PushAni = new AnimationInfo(
               new EntityNameStruct("walk_basic_against_wall", "fr33_test\\Used"), 0, 0f, 1f
               );

            this.MaxOffWallTime = .3f;
        }
    }
}
