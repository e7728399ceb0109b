/*
 * Drives a character while it is airborne. On entry it plays the idle clip as the background
 * animation, switches the rigid body to in-air gravity, and records the current horizontal speed
 * along the facing direction. Each frame it hands off to the idle state once the character reports
 * ground contact; otherwise it steers with the left stick. Pressing A switches to hovering unless
 * hover is locked. Leaving the state restores the on-ground gravity, so entry and exit must stay
 * paired.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameObjectCollections.CharacterController.StateMachine;
using MadMan3D;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
using GameObjects.Entity;
using Base3DWrappers;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using MadMan3DPhysics;

namespace GameObjectCollections.CharacterController.BugBallStates
{
    public class FallingState : BaseState
    {
        public override int StateIndex { get { return StateIndex_Static; } }
        /// <summary>
        /// Position of this state in the shared States list; other states use it to pick this one
        /// as a transition target.
        /// </summary>
        public static int StateIndex_Static = 3;

        private Vector3Class GoalVelocity = Vector3Class.Create();

        protected AnimationInfo FallingAni;
        protected float AnalogueResponseSpeed;

        public FallingState(GameInstance GameInstance, GameCharacter Character)
            : base(GameInstance, Character, "Falling")
        {

        }

        public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
            // Plays FallingAni as the background animation.
            Character.CharacterNode.LoadBackgroundAnimation(FallingAni, 0.2f, true);

            //Keep velocity while on air
            Character.CharacterNode.GetVelocity(GoalVelocity);
            // Only the horizontal speed is kept. Y is zeroed and the length is measured, then the
            // vector is replaced by the facing direction scaled by that length. For example,
            // velocity (3, -8, 4) gives magnitude 5, so the goal becomes 5 units along the facing.
            GoalVelocity.Y = 0f;
            float GoalMagnitude;
            Vector3Class.Length(GoalVelocity, out GoalMagnitude);
            Character.CharacterNode.GetFacingDirection(GoalVelocity);
            GoalVelocity.SetAs_Multiply(GoalVelocity, ref GoalMagnitude);

            // This gravity override lasts until OnStateExit writes OnGroundGravity back.
            tempV.SetValue(0f, InAirGravity, 0f);
            ((RigidBody)((GamePhysicsEntity)Character.CharacterNode).PhysicsBody).SetGravityVector(tempV);
        }

        public override void OnStateExit()
        {
            base.OnStateExit();

            tempV.SetValue(0f, OnGroundGravity, 0f);
            ((RigidBody)((GamePhysicsEntity)Character.CharacterNode).PhysicsBody).SetGravityVector(tempV);
        }

        private void OnLand()
        {
            // Only requests the switch; the state machine runs exit and enter once it sees
            // stateFinished.
            stateTransition = States[IdleState.StateIndex_Static];
            stateFinished = true;
        }

        public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            if (BugCharacter.isOnGround)
            {
                OnLand();
            }
            else
            {
                // The goal is cleared each frame so AnalogueStickVelocityUpdate builds it only
                // from this frame's stick input.
                GoalVelocity.SetValue(0f, 0f, 0f);
                AnalogueStickVelocityUpdate(AnalogStick_L, AnalogueResponseSpeed, GoalVelocity);
            }
        }

        public override void ButtonDown(UserInputButtons Button)
        {
            base.ButtonDown(Button);
            switch (Button)
            {
                case UserInputButtons.A:
                    // WalkState sets HoverLock on entry; while it stays set, A does nothing here.
                    if (!BugCharacter.HoverLock)
                    {
                        stateTransition = States[HoverState.StateIndex_Static];
                        stateFinished = true;
                    }
                    break;
                default:
                    break;
            }
        }

        protected override void SetInitialValues()
        {
            base.SetInitialValues();
            FallingAni = new AnimationInfo(new EntityNameStruct("idle", BugCharacter.AniName), 0f, 0f, 1f);
            Character.CharacterNode.LoadAnimationIntoMemory(FallingAni.Animation);
            // Response speed passed to AnalogueStickVelocityUpdate on every airborne frame.
            AnalogueResponseSpeed = 5f;
        }
    }
}
