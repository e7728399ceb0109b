/*
 * Runs a dive for the Fr33 character in phases that animation callbacks drive. During the pre-dive
 * clip a fixed horizontal goal velocity is pushed each frame under strong gravity. An in-air loop
 * then waits for ground contact, and a post-dive clip plays after landing; its end hands over to
 * WalkState. OnStateEnter saves the gravity Y and computes the goal velocity, Animate reads the
 * InAirLoop and ButtonsEnabled flags, and OnStateExit writes the saved gravity back. Touching a
 * wall before landing leads to DiveCrashState, and a Y velocity below -50 in the loop leads to
 * FallingState with a heavy landing.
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

namespace GameObjectCollections.CharacterController.Fr33
{
    public class DiveState : Fr33BaseState
    {
        /// <summary>
        /// Filled through SetInstance; this class reaches other states the same way, through
        /// WalkState.Instance and DiveCrashState.Instance.
        /// </summary>
        public static Fr33BaseState Instance;
        protected override void SetInstance(Fr33BaseState Value)
        {
            Instance = Value;
        }

        public DiveState(GameInstance GameInstance, GameCharacter Character)
            : base(GameInstance, Character, "Dive")
        { }

        /// <summary>
        /// Built once in SetInitialValues so every entry passes the same delegate objects instead
        /// of converting the methods again.
        /// </summary>
        AnimationTimeDelegateF PreDiveFinishedDel, PostDiveFinishedDel;
        Vector3Class GoalVelocity = Vector3Class.Create();

        //per state variables
        bool InAirLoop, ButtonsEnabled;
        /// <summary>
        /// Gravity Y captured on entry and written back on exit.
        /// </summary>
        float GravityMagnitude;

        protected AnimationInfo PreDiveAni,
            DiveLoopAni,
            PostDiveAni;
        protected float MinDiveSpeed, DiveYSpeed;
        
        public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            this.Character.CharacterNode.LoadForegroundAnimation(this.PreDiveAni, 0, 0, this.PreDiveFinishedDel);
            this.Character.CharacterNode.LoadBackgroundAnimation(this.DiveLoopAni, 0, false);

            this.Character.CharacterNode.PhysicsBody.GetGravityVector(tempV);
            GravityMagnitude = tempV.Y;
            // Only Y is saved; X and Z of the current gravity stay in place while diving, but exit
            // writes them back as zero.
            tempV.Y = -80f;
            this.Character.CharacterNode.PhysicsBody.SetGravityVector(tempV);

            //do mad forward velocity
            this.Character.CharacterNode.PhysicsBody.GetVelocity(tempV);
            // The vertical goal adds DiveYSpeed to the body's current Y velocity, so falling at
            // -20 gives a goal Y of 150 - 20 = 130.
            float mag = DiveYSpeed + tempV.Y;
            Character.SetGoalVelocityY(mag, 1);

            this.Character.CharacterNode.GetVelocity(GoalVelocity);
            GoalVelocity.Y = 0;
            // The mag variable is reused here: Length overwrites the Y value, and MinDiveSpeed is
            // added to the XZ speed, so a velocity of (6, 0, 8) gives 10 + 30 = 40.
            Vector3Class.Length(GoalVelocity, out mag);
            mag += MinDiveSpeed;
            // Direction comes from facing, not from current motion: the facing vector replaces
            // GoalVelocity and is then scaled by mag.
            Character.CharacterNode.GetFacingDirection(GoalVelocity);
            GoalVelocity.SetAs_Multiply(GoalVelocity, ref mag);
            
            // Both flags start false, so XZ goal velocity is pushed and button input is dropped
            // until the callbacks flip them.
            InAirLoop = false;
            this.ButtonsEnabled = false;
        }

        public override void OnStateExit()
        {
            base.OnStateExit();

            tempV.SetValue(0, GravityMagnitude, 0);
            this.Character.CharacterNode.PhysicsBody.SetGravityVector(tempV);


            this.Fr33Character.MotionEffectDeactivate();
        }

        private void OnPreDiveFinished()
        {
            InAirLoop = true;
        }

        private void OnHitGround()
        {
            // The post-dive clip's end callback is what finishes the state; setting ButtonsEnabled
            // also turns off the wall-crash check below.
            this.Character.CharacterNode.LoadForegroundAnimation(this.PostDiveAni, 0, 0.1f, this.PostDiveFinishedDel);
            ButtonsEnabled = true;
        }

        private void OnPostDiveFinished()
        {
            stateTransition = WalkState.Instance;
            WalkState.PreserveRunLevel = true;
            stateFinished = true;
        }

        protected override bool NoCapsulePhysics
        { get { return false; } }

        public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            // InAirLoop is false both during the pre-dive clip and again after landing, so the
            // stored GoalVelocity is pushed in both periods.
            if (!InAirLoop)
                Character.SetGoalVelocityXZ(GoalVelocity,1);

            if (!ButtonsEnabled && Fr33Character.IsAgainstWall)
            {
                stateTransition = DiveCrashState.Instance;
                stateFinished = true;
                return;
            }

            if (InAirLoop && Fr33Character.IsOnGround(true))
            {
                OnHitGround();
                // Clearing InAirLoop right after landing makes this branch, and OnHitGround, run
                // only once per dive.
                InAirLoop = false;
            }
            else if (InAirLoop)
            {
                this.Character.CharacterNode.GetVelocity(tempV);
                if (tempV.Y < -50f)
                {
                    // A fast fall during the loop hands over to FallingState and presets a heavy
                    // landing level for LandState.
                    stateTransition = FallingState.Instance;
                    LandState.LandLevel = LandState.LandLevels.Heavy;
                    stateFinished = true;
                    return;
                }
            }
        }

        protected override void SetInitialValues()
        {
            base.SetInitialValues();
            // All three clips come from one animation asset and differ only in their numeric
            // arguments.
            this.PreDiveAni = new AnimationInfo(
               new EntityNameStruct("jump_dive_center_noheight", "fr33_test\\Used"), 0.7f, 1.2f, 2f
               );
            this.DiveLoopAni = new AnimationInfo(
               new EntityNameStruct("jump_dive_center_noheight", "fr33_test\\Used"), 1.46f, 2f, 1f
               );
            this.PostDiveAni = new AnimationInfo(
               new EntityNameStruct("jump_dive_center_noheight", "fr33_test\\Used"), 1.46f, 0, 2f
               );
            this.MinDiveSpeed = 30f;
            this.DiveYSpeed = 150f;

            this.PreDiveFinishedDel = this.OnPreDiveFinished;
            this.PostDiveFinishedDel = this.OnPostDiveFinished;
        }

        public override void ButtonDown(UserInputButtons Button)
        {
            // Button input is ignored until OnHitGround has run.
            if (!this.ButtonsEnabled)
                return;
            ButtonDownStd(Button);
        }
    }
}
