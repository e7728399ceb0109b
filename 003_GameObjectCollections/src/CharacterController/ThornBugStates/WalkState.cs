/*
 * Walking state for a bug character. Each Animate call turns the stick into a camera-relative goal
 * direction. It hands off to the turn state when that direction points behind the character, or to
 * idle when there is no input. Otherwise it drives a fixed ground speed. Entering the state starts
 * the walk animation and sound, and exiting stops the sound.
 */
using System;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using Base3DWrappers;
using MadMan3DPhysics;
using Utilities;

namespace GameObjectCollections.CharacterController.ThornBugStates
{
    public class WalkState : BaseState
    {
        #region Members
        public override int StateIndex
        {
            get { return StateIndex_Static; }
        }
        public static int StateIndex_Static = 2;

        protected float WalkSpeed;
        
        protected GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo WalkAni;
        protected SoundWrapper WalkSound;
        #endregion

        /// <summary>
        /// Static, so every instance shares it. Animate raises it to the largest |Z| velocity seen,
        /// and it never drops below its starting 10.
        /// </summary>
        public static float ActualMaxSpeed = 10; // units per second

        #region Constructor and Destructor
        public WalkState(GameInstance GameInstance, GameCharacter Character)
            : base(GameInstance, Character, "Walk")
        { }
        #endregion

        #region Public Methods

        #region State Control Methods
        public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
            Character.CharacterNode.LoadBackgroundAnimation(WalkAni, 0.1f);
            WalkSound.Play(true);
        }

        public override void OnStateExit()
        {
            base.OnStateExit();
            WalkSound.Stop();
        }
        #endregion
        
        Vector3Class GoalVelocity = Vector3Class.Create();

        public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            Character.CharacterNode.GetVelocity(tempV);
            ActualMaxSpeed = Math.Max(ActualMaxSpeed, Math.Abs(tempV.Z));

            base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
            Rotation.GetGoalDirection(GameInstance.RenderController.Camera.DirectionVector, AnalogStick_L, Character.CharacterNode.PhysicsBody.XZConstraint, AStickMinFilter, GoalVelocity);

            float Temp;
            Vector3Class.Dot(GoalVelocity, Character.CharacterNode.FacingDirection, out Temp);
            // Checked before the empty test. An empty goal gives a dot of 0, which is not below 0,
            // so it falls through to idle.
            if (Temp < 0)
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
            				
            // While off the ground no goal velocity is set, so speed is applied only when
            // grounded.
            if (BugCharacter.isOnGround)
            {
                // Overrides the 30 from SetInitialValues on every grounded frame, so the speed
                // actually used is 10. Example: direction (0.6, 0, 0.8) becomes (6, 0, 8).
                WalkSpeed = 10;
                Temp = WalkSpeed;
                GoalVelocity.X = Temp*GoalVelocity.X;
                GoalVelocity.Z = Temp*GoalVelocity.Z;
                GoalVelocity.Y = 0;                
                Character.SetGoalVelocityXZ(GoalVelocity, 1.0f);
            }

            // The animation speed tweak follows only the stick's sideways deflection. Example: X =
            // -0.6 gives 0.3.
            float tweak = 0.5f * Math.Abs(AnalogStick_L.X);
            Character.CharacterNode.SetCurrentBGAnimationSpeedTweak(tweak);
        }

        public override void ButtonDown(UserInputButtons Button)
        {
        }
        #endregion

        /// <summary>
        /// Loads the walk animation and creates the sound once; OnStateEnter uses both.
        /// </summary>
        protected override void SetInitialValues()
        {
            base.SetInitialValues();
            WalkSpeed = 30;
            WalkAni = new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo(new EntityNameStruct("run", "thornbug2"));
            BugCharacter.CharacterNode.LoadAnimationIntoMemory(WalkAni.Animation);
            WalkSound = new SoundWrapper(GameInstance, new EntityNameStruct("Bug_Run2", "bugs"));
        }
    }
}
