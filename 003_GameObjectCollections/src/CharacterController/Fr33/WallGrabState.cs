/*
 * Holds the character on a wall while airborne. On entry it faces the character into the wall and
 * swaps gravity from straight down to a push of the same strength toward the wall; on exit it
 * restores downward gravity. The grab animation calls OnGrabFinished when done, which turns the
 * character away from the wall, starts the holding loop and unlocks jumping with A and diving with
 * Y. Each Animate call drops to falling if the character leaves the wall-jump volume or stays off
 * the wall too long. Otherwise it steers the character by the wall's velocity or back toward the
 * wall.
 */
using System;
using Base3DWrappers;
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using MadMan3DPhysics;
using GameObjectCollections.InteractiveObjects;


namespace GameObjectCollections.CharacterController.Fr33
{
    /// <summary>
    /// This state occurs when Freddie is hitting a wall while not on the ground
    /// </summary>
    public class WallGrabState : Fr33BaseState
    {
        public static Fr33BaseState Instance;



        protected AnimationInfo WallGrabAni;
        protected AnimationInfo HoldingAni;
        AnimationTimeDelegateF GrabFinishedDel;

        /// <summary>
        /// Speed toward the wall, applied as the goal XZ velocity while the character is briefly
        /// off the wall.
        /// </summary>
        protected float WallDirectionSpeed;
        Vector3Class WallDirectionVel = Vector3Class.Create();
        /// <summary>
        /// Strength of gravity saved on entry. It is used to aim gravity at the wall and to restore
        /// it on exit.
        /// </summary>
        float GravityMagnitude;
        /// <summary>
        /// Grace period in seconds the character may spend off the wall before falling.
        /// OffWallTimer counts it down and is refilled whenever the wall is touched.
        /// </summary>
        float MaxOffWallTime;
        float OffWallTimer;
        /// <summary>
        /// Stays false until OnGrabFinished runs, which blocks the jump and dive buttons during the
        /// grab animation.
        /// </summary>
        bool IntroFinished;

        public WallGrabState(GameInstance GameInstance, GameCharacter Character)
            : base(GameInstance, Character, "WallGrab") { }

        protected override void SetInstance(Fr33BaseState Value) { Instance = Value; }

        protected override bool NoCapsulePhysics { get { return true; } }


        public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            // Load Animation
            Character.CharacterNode.LoadForegroundAnimation(WallGrabAni, 0.2f, 0, GrabFinishedDel, float.MaxValue);

            // Reset Physics
            WallDirectionVel.SetValue(Fr33Character.WallNormal);
            // Flattening to the XZ plane before normalizing keeps a sloped wall from tilting the
            // direction; the negation reverses the wall normal so the vector points into the wall.
            WallDirectionVel.Y = 0;
            WallDirectionVel.Normalize();
            WallDirectionVel.Negate();
            ((GameBody)Character.CharacterNode).SetFacingDirection_AniThread(WallDirectionVel);


            ((RigidBody)((GamePhysicsEntity)Character.CharacterNode).PhysicsBody).GetGravityVector(tempV);
            // Stored as the negated Y component, so downward gravity gives a positive size.
            GravityMagnitude = -tempV.Y;

            // Gravity now pulls sideways into the wall with its original strength; e.g. gravity
            // (0, −9.8, 0) and wall normal (1, 0, 0) give (−9.8, 0, 0).
            tempV.SetAs_Multiply(WallDirectionVel, ref GravityMagnitude);
            ((RigidBody)((GamePhysicsEntity)Character.CharacterNode).PhysicsBody).SetGravityVector(tempV);


            // Copied to a local because SetAs_Multiply takes the factor by ref. The direction
            // becomes a velocity of WallDirectionSpeed into the wall, e.g. (−20, 0, 0).
            float dt = WallDirectionSpeed;
            WallDirectionVel.SetAs_Multiply(WallDirectionVel, ref dt);

            OffWallTimer = MaxOffWallTime;
            IntroFinished = false;
        }

        public override void OnStateExit()
        {
            base.OnStateExit();

            // Gravity is rebuilt as straight down with the saved size, not restored from the
            // original vector.
            tempV.SetValue(0, -GravityMagnitude, 0);
            ((RigidBody)((GamePhysicsEntity)Character.CharacterNode).PhysicsBody).SetGravityVector(tempV);

            Fr33Character.ReverseWallDirection = false;
            ((RigidBody)((GamePhysicsEntity)Character.CharacterNode).PhysicsBody).UnFreeze();
        }




        /// <summary>
        /// Callback handed to the grab animation in OnStateEnter.
        /// </summary>
        void OnGrabFinished()
        {
            // Turn Around
            ((GameBody)Character.CharacterNode).GetFacingDirection(tempV);
            // The facing flips from into the wall to away from it. ReverseWallDirection records
            // the flip on Fr33Character, and OnStateExit clears it.
            tempV.Negate();
            ((GameBody)Character.CharacterNode).SetFacingDirection_AniThread(tempV);

            Fr33Character.ReverseWallDirection = true;
            Character.CharacterNode.LoadBackgroundAnimation(HoldingAni, 0, false);
            IntroFinished = true;
        }


        public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            // Make Sure there is a wall
            if (!Fr33Character.IsInIV(InteractiveVolume.InteractiveVolumeTypes.WallJump))
            {
                // Leaving the wall-jump volume ends the grab at once.
                stateTransition = FallingState.Instance;
                stateFinished = true;
                return;
            }

            // OffWall Timer
            if (!Fr33Character.IsAgainstWall)
            {
                // Off-wall time only accumulates between contacts. With MaxOffWallTime 0.2, the
                // character falls after more than 0.2 s off the wall in a row, and until then is
                // pushed back toward it.
                OffWallTimer -= SecondsElapsed;
                if (OffWallTimer < 0)
                {
                    stateTransition = FallingState.Instance;
                    stateFinished = true;
                    return;
                }
                Character.SetGoalVelocityXZ(WallDirectionVel, 1);
            }
            else
                OffWallTimer = MaxOffWallTime;


            // Movement
            if (Fr33Character.IsAgainstWall)
            {
                // While touching the wall, the goal velocity follows the wall's own velocity on
                // all three axes.
                Character.SetGoalVelocityXZ(Fr33Character.WallVelocity, 1);
                Character.SetGoalVelocityY(Fr33Character.WallVelocity.Y, 1);
            }
        }

        public override void ButtonDown(UserInputButtons Button)
        {
            base.ButtonDown(Button);

            // Jump and dive are ignored until the grab animation has finished; other buttons are
            // ignored throughout.
            if (!IntroFinished)
                return;

            switch (Button)
            {
                case UserInputButtons.A:
                    stateTransition = WallJumpState.Instance;
                    stateFinished = true;
                    break;
                case UserInputButtons.Y:
                    stateTransition = DiveState.Instance;
                    stateFinished = true;
                    break;
            }
        }


        protected override void SetInitialValues()
        {
            base.SetInitialValues();

            // HoldingAni is the loop started by OnGrabFinished; WallGrabAni plays once on entry.
            HoldingAni = new AnimationInfo(new EntityNameStruct("wallgrabr_test", "fr33_test\\Used"), 0, 1, 1);
            WallGrabAni = new AnimationInfo(new EntityNameStruct("wallgrabr180_test", "fr33_test\\Used"), 0, 1, 1);
            GrabFinishedDel = new AnimationTimeDelegateF(OnGrabFinished);

            // Defaults: a push of 20 toward the wall and a 0.2 s off-wall grace period.
            WallDirectionSpeed = 20;
            MaxOffWallTime = 0.2f;
        }


    }
}
