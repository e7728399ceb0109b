/*
 * Runs ground movement for a character. On entry it loops the run clip, starts one of two run
 * sounds chosen at random, begins the character's walk routine, sets HoverLock and applies in-air
 * gravity; exit stops the sound, ends the walk routine and restores ground gravity. Each frame it
 * turns the left stick into a camera-relative goal direction. It switches to turning when that
 * direction points away from the facing, and to idle when the stick gives no direction. Otherwise,
 * on the ground, it scales the direction to a fixed speed and sets it as the horizontal goal
 * velocity. Buttons lead directly to jump, dash, reverse dash, energize or super jump.
 */
using System;
using System.Linq;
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
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using Base3DWrappers;
using MadMan3DPhysics;
using Utilities;

namespace GameObjectCollections.CharacterController.BugBallStates
{
    public class WalkState : BaseState
    {
        public override int StateIndex { get { return StateIndex_Static; } }

        public static int StateIndex_Static = 2;

        private SoundWrapper WalkSound_Current;

        protected float WalkSpeed;
        protected AnimationInfo WalkAni;
        protected SoundWrapper[] WalkSounds;

        /// <summary>
        /// Static across all WalkState instances. It grows to the largest absolute Z velocity seen
        /// by any walking character and is never lowered in this class.
        /// </summary>
        public static float ActualMaxSpeed = 10f;

        public WalkState(GameInstance GameInstance, GameCharacter Character)
            : base(GameInstance, Character, "Walk")
        {

        }

        public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
            Character.CharacterNode.LoadBackgroundAnimation(WalkAni, 0.1f, true);
            // Random.Next(Length) yields 0 or 1 here. The chosen sound is kept so OnStateExit
            // stops the same one.
            WalkSound_Current = WalkSounds[Random.Next(WalkSounds.Length)];
            WalkSound_Current.Play(true);

            BugCharacter.BeginWalkPM();
            // HoverLock is not cleared on exit in this class; FallingState checks it before
            // allowing a hover.
            BugCharacter.HoverLock = true;

            // The in-air gravity value also applies while walking; OnStateExit restores
            // OnGroundGravity.
            tempV.SetValue(0f, InAirGravity, 0f);
            ((RigidBody)((GamePhysicsEntity)Character.CharacterNode).PhysicsBody).SetGravityVector(tempV);
        }

        public override void OnStateExit()
        {
            base.OnStateExit();
            WalkSound_Current.Stop();

            BugCharacter.EndWalkPM();

            tempV.SetValue(0f, OnGroundGravity, 0f);
            ((RigidBody)((GamePhysicsEntity)Character.CharacterNode).PhysicsBody).SetGravityVector(tempV);
        }

        /// <summary>
        /// Reused every frame; GetGoalDirection writes the stick direction into it.
        /// </summary>
        private Vector3Class GoalVelocity = Vector3Class.Create();

        public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            Character.CharacterNode.GetVelocity(tempV);
            // Sampled before base.Animate, so it reflects the velocity left by the previous frame.
            ActualMaxSpeed = Math.Max(ActualMaxSpeed, Math.Abs(tempV.Z));

            base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
            FallingCheck(SecondsElapsed);

            // Writes a camera-relative direction from the stick into GoalVelocity, limited by the
            // body's XZConstraint and filtered by AStickMinFilter.
            Rotation.GetGoalDirection(GameInstance.RenderController.Camera.DirectionVector, AnalogStick_L, ((RigidBody)((GamePhysicsEntity)Character.CharacterNode).PhysicsBody).XZConstraint, AStickMinFilter, GoalVelocity, true);

            float Dot;
            Vector3Class.Dot(GoalVelocity, ((GameBody)Character.CharacterNode).FacingDirection, out Dot);
            // A negative dot means the direction is more than 90 degrees from the facing. For
            // example, facing (0,0,1) and direction (0,0,-1) give -1 and hand off to TurnState. An
            // empty direction gives 0, which passes this check and reaches the idle check below.
            if (Dot < 0.0)
            {
                stateTransition = States[TurnState.StateIndex_Static];
                stateFinished = true;
                return;
            }

            if (GoalVelocity.IsEmpty())
            {
                stateTransition = States[IdleState.StateIndex_Static];
                stateFinished = true;
                return;
            }

            float Speed;
            // In the air the goal velocity is not set this frame, though the transition checks
            // above still ran.
            if (BugCharacter.isOnGround)
            {
                // This overwrites the 30f from SetInitialValues on every grounded frame. A unit
                // direction (0.6, 0, 0.8) becomes (30, 0, 40).
                WalkSpeed = 50f;
                Speed = WalkSpeed;
                GoalVelocity.X = Speed * GoalVelocity.X;
                GoalVelocity.Z = Speed * GoalVelocity.Z;
                GoalVelocity.Y = 0f;

                Character.SetGoalVelocityXZ(GoalVelocity, 1f);
            }

            // The run clip's speed tweak follows stick X deflection: full deflection gives 2, half
            // gives 1, and a centred stick gives 0.
            float Speed_Tweak = 2f * Math.Abs(AnalogStick_L.X);
            Character.CharacterNode.SetCurrentBGAnimationSpeedTweak(Speed_Tweak);
        }

        public override void ButtonDown(UserInputButtons Button)
        {
            switch (Button)
            {
                case UserInputButtons.A:
                    stateTransition = States[JumpState.StateIndex_Static];
                    stateFinished = true;
                    break;
                case UserInputButtons.RT:
                    stateTransition = States[DashState.StateIndex_Static];
                    stateFinished = true;
                    break;
                case UserInputButtons.LT:
                    stateTransition = States[ReverseDashState.StateIndex_Static];
                    stateFinished = true;
                    break;
                case UserInputButtons.X:
                    // X switches state only while CanEnergize is true; every other listed button
                    // switches unconditionally.
                    if (BugCharacter.CanEnergize)
                    {
                        stateTransition = States[EnergizeState.StateIndex_Static];
                        stateFinished = true;
                    }
                    break;
                case UserInputButtons.B:
                    stateTransition = States[SuperJumpState.StateIndex_Static];
                    stateFinished = true;
                    break;
                default:
                    break;
            }
        }

        protected override void SetInitialValues()
        {
            base.SetInitialValues();
            WalkSpeed = 30f;
            WalkAni = new AnimationInfo(new EntityNameStruct("run", BugCharacter.AniName), 0f, 0f, 1f);
            Character.CharacterNode.LoadAnimationIntoMemory(WalkAni.Animation);

            // Exactly two run sounds, which sets the range of the random pick in OnStateEnter.
            WalkSounds = new SoundWrapper[] { new SoundWrapper(GameInstance, new EntityNameStruct("bug_run", "bugs")),
                                              new SoundWrapper(GameInstance, new EntityNameStruct("bug_run2", "bugs")) };
        }

        public override void Dispose()
        {
            base.Dispose();
            // Disposes both sounds, including whichever one played last.
            for (int a = 0; a < WalkSounds.Length; a++)
            {
                WalkSounds[a].Dispose();
            }
        }
    }
}
