/*
 * Drives a short backward dash for the bug character. On entry it plays a burp animation and
 * sound, turns the reversed facing direction into a fixed-speed goal velocity, and switches
 * gravity to the in-air value. Each Animate call advances a timer and keeps pushing the horizontal
 * part of that velocity. The dash hands over to the idle state once RT is released after the
 * minimum time, or when the maximum time runs out. Button presses can end it early in a jump,
 * super jump or forward dash. Exit restores ground gravity, so entry and exit stay paired.
 */
using System;
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using Base3DWrappers;
using MadMan3DPhysics;

namespace GameObjectCollections.CharacterController.BugBallStates
{
    public class ReverseDashState : BaseState
    {
        #region Variables
        /// <summary>
        /// Position of this state in the States table; this file picks its own transition targets
        /// the same way, through the other states' static indexes.
        /// </summary>
        public static int StateIndex_Static = 11;
        /// <summary>
        /// Seconds spent in the current dash; reset on every entry and compared with MinDashTime
        /// and MaxDashTime in Animate.
        /// </summary>
        protected float DashTimer;

        protected float MaxDashTime;
        protected float MinDashTime;

        protected float DashSpeed;
        /// <summary>
        /// Computed once per entry and reused on every update, with only its X and Z applied.
        /// </summary>
        private Vector3Class GoalVelocity = Vector3Class.Create();

        protected SoundWrapper[] DashSounds;
        private SoundWrapper DashSound_Current;

        protected AnimationInfo DashAni;
        protected AnimationInfo DashBGAni;
        #endregion
        #region Constructors
        public ReverseDashState(GameInstance GameInstance, GameCharacter Character)
            : base(GameInstance, Character, "ReverseDash")
        {
        }
        #endregion
        #region Accessors
        public override int StateIndex
        {
            get
            {
                return ReverseDashState.StateIndex_Static; 
            }
        }
        #endregion
        #region Methods
        #region Virtual
        #region State
        public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
            Character.CharacterNode.LoadForegroundAnimation(DashAni, BaseState.AStickMinFilter, BaseState.AStickMinFilter);

            Character.CharacterNode.LoadBackgroundAnimation(DashBGAni, 0f, false);
            DashTimer = 0f;

            // With speed 100 and facing (0,0,1), the goal becomes (0,0,100), then (0,0,-100) after
            // Negate, which points the dash backward.
            DashSpeed = 100;
            Character.CharacterNode.GetFacingDirection(GoalVelocity);
            GoalVelocity.SetAs_Multiply(GoalVelocity, ref DashSpeed);
            GoalVelocity.Negate();
            // Next(Length) returns 0 to Length-1, so with the single sound built in
            // SetInitialValues, index 0 is always chosen.
            DashSound_Current = DashSounds[BaseState.Random.Next(DashSounds.Length)];
            DashSound_Current.Reset();
            DashSound_Current.Play(false);
            BugCharacter.Burp();
            // Gravity stays at the in-air value for the whole dash until OnStateExit puts
            // OnGroundGravity back.
            tempV.SetValue(0, InAirGravity, 0);
            ((RigidBody)Character.CharacterNode.PhysicsBody).SetGravityVector(tempV);
        }

        public override void OnStateExit()
        {
            base.OnStateExit();
            tempV.SetValue(0, OnGroundGravity, 0);

            ((RigidBody)Character.CharacterNode.PhysicsBody).SetGravityVector(tempV);
        }

        public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
            // At 60 updates a second with MinDashTime 0.1 and MaxDashTime 0.2, a released RT ends
            // the dash from about the seventh update. The check comes before the increment, so the
            // last push can run slightly past MaxDashTime.
            if (DashTimer < MaxDashTime)
            {
                DashTimer += SecondsElapsed;
                // Before the minimum time has passed, the dash keeps going even with RT released.
                if (DashTimer > MinDashTime && !Character.ButtonIsDown(UserInputButtons.RT))
                {
                    this.stateTransition = States[IdleState.StateIndex_Static];
                    this.stateFinished = true;
                    return;
                }
                tempV.X = GoalVelocity.X;
                tempV.Z = GoalVelocity.Z;
                // Vertical speed is zeroed so only X and Z are handed to SetGoalVelocityXZ.
                tempV.Y = 0;
                Character.SetGoalVelocityXZ(tempV, 1f);

                return;
            }
            this.stateTransition = States[IdleState.StateIndex_Static];
            this.stateFinished = true;
            return;
        }

        public override void ButtonDown(UserInputButtons Button)
        {
            base.ButtonDown(Button);
            // Buttons other than A, B and RT leave the dash running; pressing RT again switches to
            // the forward DashState.
            switch (Button)
            {
                case UserInputButtons.A:
                    this.stateTransition = States[JumpState.StateIndex_Static];
                    this.stateFinished = true;
                    break;
                case UserInputButtons.B:
                    this.stateTransition = States[SuperJumpState.StateIndex_Static];
                    this.stateFinished = true;
                    break;
                case UserInputButtons.RT:
                    this.stateTransition = States[DashState.StateIndex_Static];
                    this.stateFinished = true;
                    break;
            }
        }
        #endregion
        protected override void SetInitialValues()
        {
            base.SetInitialValues();
            DashAni = new AnimationInfo(new EntityNameStruct("burp_back", BugCharacter.AniName), 0.4f, 0, 1);
            BugCharacter.CharacterNode.LoadAnimationIntoMemory(DashAni.Animation);

            DashBGAni = new AnimationInfo(new EntityNameStruct("idle", BugCharacter.AniName), 0, 0, 1);
            BugCharacter.CharacterNode.LoadAnimationIntoMemory(DashBGAni.Animation);

            // OnStateEnter overwrites this speed with 100 before use; the two times bound how long
            // Animate keeps dashing.
            DashSpeed = 20;
            MaxDashTime = 0.2f;
            MinDashTime = 0.1f;

            // Each entry of this array is disposed in Dispose.
            DashSounds = new SoundWrapper[] { new SoundWrapper(GameInstance, new EntityNameStruct("bug_burp", "Bugs")) };
        }
        public override void Dispose()
        {
            base.Dispose();
            for (int i = 0; i < DashSounds.Length; ++i)
            {
                DashSounds[i].Dispose();
            }
        }
        #endregion
        #endregion
    }
}
