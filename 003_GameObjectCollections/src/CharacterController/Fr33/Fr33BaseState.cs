/*
 * Base for the Fr33 character's states, holding the checks that every concrete state can call from
 * its input and update hooks to pick what comes next. A check that succeeds stores the next
 * state's static Instance in stateTransition and sets stateFinished, and the state machine reads
 * both through StateTransition and StateFinished. OnStateEnter clears the finished flag and picks
 * the collision hull, so subclasses that override it should call base first. Each subclass stores
 * itself in its own static Instance, so every target state must be built before a transition to it
 * is read.
 */
using System;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjectCollections.CharacterController;
using MadMan3DPhysics;
using GameObjectCollections.CharacterController.StateMachine;
using GameObjectCollections.InteractiveObjects;
using static GameObjectCollections.CharacterController.StateMachine.CharacterState;
using static GameObjectCollections.InteractiveObjects.InteractiveVolume;
using Base3DWrappers;
using Utilities;

namespace GameObjectCollections.CharacterController.Fr33
{
    public abstract class Fr33BaseState : CharacterState
    {
        protected Vector2Class CurrentAnalogStick = new Vector2Class();
        protected static Random Random = new Random();

        protected const bool UseAnalogueInitialization = false;

        protected const UserInputButtons JumpButton = UserInputButtons.A;
        protected const UserInputButtons HurdleButton = UserInputButtons.B;
        protected const UserInputButtons RunButton = UserInputButtons.RT;
        protected const UserInputButtons SlideButton = UserInputButtons.X;
        protected const UserInputButtons DiveButton = UserInputButtons.Y;
        protected const UserInputButtons AttackButton = UserInputButtons.LT;
        protected const UserInputButtons BulletButton = UserInputButtons.Y;

        /// <summary>
        /// Passed to Rotation.GetGoalDirection as the stick filter value.
        /// </summary>
        protected const float AStickMinFilter = 0.05f;
        protected bool stateFinished;
        protected Fr33BaseState stateTransition;
        protected abstract void SetInstance(Fr33BaseState Instance);
        /// <summary>
        /// Scratch vector used by FallingCheck and AnalogueStickVelocityUpdate; its contents only
        /// last until the next helper call.
        /// </summary>
        protected Vector3Class tempV = Vector3Class.Create();

        public Fr33BaseState(GameInstance GameInstance, GameCharacter Character, string Name) : base(GameInstance, Character, Name)
        {
            // This virtual call runs the subclass override before the subclass constructor body,
            // so the override should only store the reference. Each new object replaces the
            // previous Instance of that subclass.
            SetInstance(this);
        }

        public Fr33Controller Fr33Character => (Fr33Controller)Character;
        protected virtual bool NoCapsulePhysics => false;

        public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            CurrentAnalogStick.SetValue(AnalogStick_L);

            // Instances are reused, so without this reset a re-entered state would report finished
            // at once from its previous run; stateTransition is left alone but is only read after
            // the flag is set again.
            stateFinished = false;

            // States that opt out get the box hull; the return stops the capsule call below from
            // replacing it.
            if (NoCapsulePhysics)
            {
                Fr33Character.SetBoxHullPhysics();
                return;
            }

            Fr33Character.SetCapsulePhysics();
        }


        // Standard Button Down for primary states (jump, hurdle, slide, dive)
        protected void ButtonDownStd(UserInputButtons Button)
        {
            ButtonDownStd(Button, false);
        }

        protected void ButtonDownStd(UserInputButtons Button, bool SuperJump)
        {
            base.ButtonDown(Button);

            // Holding LT blocks all four primary transitions, while the base ButtonDown above
            // still runs.
            if (!Character.ButtonIsDown(UserInputButtons.LT))
            {
                switch (Button)
                {
                    case JumpButton:
                        // SuperJump only picks which jump state follows the jump button; the other
                        // buttons ignore it.
                        if (SuperJump)
                            stateTransition = SuperJumpState.Instance;
                        else
                            stateTransition = JumpState.Instance;
                        stateFinished = true;
                        break;
                    case HurdleButton:
                        stateTransition = HurdleState.Instance;
                        stateFinished = true;
                        break;
                    case SlideButton:
                        stateTransition = SlideState.Instance;
                        stateFinished = true;
                        break;
                    case DiveButton:
                        stateTransition = DiveState.Instance;
                        stateFinished = true;
                        break;
                }
            }
        }

        public override CharacterState StateTransition => stateTransition;

        public override bool StateFinished => stateFinished;

        protected static float MaxFallSpeed => -5;

        /// <summary>
        /// Switches to FallingState only when off the ground and falling faster than MaxFallSpeed.
        /// A Y velocity of -6 is below -5 and triggers it; -3 does not, so short drops and the rise
        /// of a jump stay in the current state.
        /// </summary>
        protected void FallingCheck()
        {
            if (Fr33Character.IsOnGround(true))
                return;

            Fr33Character.CharacterNode.GetVelocity(tempV);
            if (tempV.Y >= MaxFallSpeed)
                return;

            stateFinished = true;
            stateTransition = FallingState.Instance;
        }

        /// <summary>
        /// The goal direction from camera and stick is written into tempV. When it is not empty,
        /// AnalogueResponseSpeed times that direction is added to GoalVelocity on X and Z:
        /// GoalVelocity (1,0,0), speed 4 and direction (0,0,1) give (1,0,4). When the stick is
        /// filtered out, GoalVelocity is used unchanged; Y is zeroed because only XZ is set.
        /// </summary>
        protected void AnalogueStickVelocityUpdate(Vector2Class AnalogStick, float AnalogueResponseSpeed, Vector3Class GoalVelocity)
        {
            Rotation.GetGoalDirection(
                GameInstance.RenderController.Camera.DirectionVector,
                AnalogStick,
                ((RigidBody)Character.CharacterNode.PhysicsBody).XZConstraint,
                AStickMinFilter,
                tempV,
                false);

            if (!tempV.IsEmpty())
            {
                tempV.X = GoalVelocity.X + AnalogueResponseSpeed * tempV.X;
                tempV.Z = GoalVelocity.Z + AnalogueResponseSpeed * tempV.Z;
                tempV.Y = 0;
                Character.SetGoalVelocityXZ(tempV, 1);
            }
            else
                Character.SetGoalVelocityXZ(GoalVelocity, 1);
        }

        protected bool WallGrabCheck()
        {
            float Result;
            if (Fr33Character.IsAgainstWall && Fr33Character.IsInIV(InteractiveVolumeTypes.WallJump))
            {
                Vector3Class.Dot(Fr33Character.WallNormal, Character.CharacterNode.FacingDirection, out Result);
                // Requires the facing to oppose the wall normal. For unit vectors, head-on gives
                // -1, and anything below -0.45 is within about 63 degrees of head-on.
                if (Result < -0.45f)
                {
                    stateTransition = WallGrabState.Instance;
                    stateFinished = true;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A ceiling hang needs both ceiling contact and a CeilingHang volume; there is no facing
        /// test.
        /// </summary>
        protected bool CeilingGrabCheck()
        {
            if (Fr33Character.IsAgainstCeiling && Fr33Character.IsInIV(InteractiveVolumeTypes.CeilingHang))
            {
                stateTransition = CeilingGrabState.Instance;
                stateFinished = true;
                return true;
            }

            return false;
        }

        protected bool LedgeCheck()
        {
            float Result;
            if (Fr33Character.IsAgainstWall && Fr33Character.IsInIV(InteractiveVolumeTypes.Ledge))
            {
                Vector3Class.Dot(Fr33Character.WallNormal, Character.CharacterNode.FacingDirection, out Result);
                // This is the WallGrabCheck facing test reversed, so a dot of exactly -0.45 passes
                // here but fails WallGrabCheck.
                if (Result > -0.45f)
                    return false;

                // Stored on the static before the height test, so it stays set even if the climb
                // is then rejected.
                LedgeClimbState.LedgeIV = Fr33Character.GetIV(InteractiveVolumeTypes.Ledge);
                // The difference between the ledge volume's box top and the character's box top.
                // For example, a ledge top of 3.0 and a character top of 2.2 give 0.8, which must
                // not exceed MaxLedgeClimbHeight.
                float DeltaHeight = ((RigidBody)LedgeClimbState.LedgeIV.Volume.PhysicsBody).AABB_max.Y - ((RigidBody)Fr33Character.CharacterNode.PhysicsBody).AABB_max.Y;
                if (DeltaHeight > Fr33ControllerDefinition.MaxLedgeClimbHeight)
                    return false;

                stateTransition = LedgeClimbState.Instance;
                stateFinished = true;

                return true;
            }

            return false;
        }


    }
}
