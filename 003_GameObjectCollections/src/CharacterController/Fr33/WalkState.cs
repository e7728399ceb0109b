/*
 * Moves a character on the ground at one of six speed levels, from a walk up to the fastest run,
 * each with its own speed factor and looping animation. Entering resets the level to zero unless
 * the one-shot PreserveRunLevel flag is set, and RT raises it by one step. Each frame it checks
 * for falling and turns stick input into a horizontal force scaled by level speed, ground
 * friction, mass and gravity. The state ends into stop-run or idle when input stops or points
 * backward, and into push or crash when walking into a wall. Other code reads the current run
 * animation through the static CurrentRunAni.
 */
using MadMan3DPhysics;
using GameObjects;
using Base3DWrappers;
using Utilities;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using GameObjectCollections.InteractiveObjects;

namespace GameObjectCollections.CharacterController.Fr33
{
    public class WalkState : Fr33BaseState
    {
        public static Fr33BaseState Instance;

        /// <summary>
        /// CurrentLevel indexes both Speeds and Anis, so it must stay within 0 to 5; IncrLevelCheck
        /// stops at the last index.
        /// </summary>
        protected int CurrentLevel = 0;

        protected float[] Speeds;

        Vector3Class GoalVelocity = Vector3Class.Create();

        protected AnimationInfo[] Anis;        

        public WalkState(GameInstance GameInstance, GameCharacter Character)
            : base(GameInstance, Character, "Walk")
        {            
        }

        protected override void SetInstance(Fr33BaseState Value)
        {
            Instance = Value;
        }

        /// <summary>
        /// The flag is read and cleared on every entry, so it must be set just before entering this
        /// state to carry the run level over.
        /// </summary>
        public static bool PreserveRunLevel = false;

        public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R,
            float LTrigger, float RTrigger)
        {
            base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);                        

            if (!PreserveRunLevel)
                CurrentLevel = 0;
            PreserveRunLevel = false;

            // The animation is loaded only when a different one is playing.
            if (!Character.CharacterNode.IsCurrentBGAnimation(Anis[CurrentLevel]))
                Character.CharacterNode.LoadBackgroundAnimation(Anis[CurrentLevel], .1f, true);
        }

        public override void OnStateExit()
        {
            base.OnStateExit();
        }

        public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R,
            float LTrigger, float RTrigger)
        {
            base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);           
            
            FallingCheck();            

            Rotation.GetGoalDirection(
                GameInstance.RenderController.Camera.DirectionVector,
                AnalogStick_L, Character.CharacterNode.PhysicsBody.XZConstraint, AStickMinFilter, GoalVelocity, false);            

            // Give up walking if no joystick input or input points backwards
            float dot = 0;
            // A negative dot means the goal points more than 90 degrees away from the facing
            // direction.
            Vector3Class.Dot(GoalVelocity, Character.CharacterNode.FacingDirection, out dot);
            if ((GoalVelocity.IsEmpty()) || (dot < 0))
            {
                // Level 0 goes straight to idle; any run level goes through stop-run first.
                if (CurrentLevel > 0)
                {
                    stateTransition = StopRunState.Instance;
                }
                else
                {
                    stateTransition = IdleState.Instance;
                }
                stateFinished = true;
                return;
            }

            // If want to walk forward, but are against wall, push or crash instead
            if (Fr33Character.IsAgainstWall)
            {
                // The negation makes a goal pointing against the wall normal count as positive.
                // For unit vectors, a value above 0.8 means within about 37 degrees of straight
                // into the wall.
                Vector3Class.Dot(Fr33Character.WallNormal, GoalVelocity, out dot);
                dot = -dot;
                if (dot > .8f)
                {
                    // Levels 0 and 1 push against the wall; level 2 and above crash.
                    if (CurrentLevel < 2)
                    {
                        stateTransition = PushState.Instance;
                    }
                    else
                    {
                        stateTransition = RunLightCrashState.Instance;
                    }                    
                    stateFinished = true;
                    return;
                }
            }

            Character.CharacterNode.SetFacingDirection_AniThread(GoalVelocity);
            
            // Normal gravity Y is negative here, so the leading minus gives a positive scale. E.g.
            // level 3 (speed 30), friction 0.5, mass 2 and Y -9.8 give 294, which multiplies goal
            // X and Z.
            Character.CharacterNode.PhysicsBody.GetGravityVector(tempV);
            float gravity = -Speeds[CurrentLevel]
                    * Character.GroundFriction * Character.CharacterNode.PhysicsBody.Mass * tempV.Y;
            GoalVelocity.X *= gravity;
            GoalVelocity.Z *= gravity;
            GoalVelocity.Y = 0;
            Character.CharacterNode.PhysicsBody.AddForce(GoalVelocity);   
        }

        protected void IncrLevelCheck()
        {
            // At the top level, RT has no effect.
            if (CurrentLevel == Anis.Length - 1) return;

            CurrentLevel++;
            AnimationInfo Ani = Anis[CurrentLevel];
            if (!Character.CharacterNode.IsCurrentBGAnimation(Ani))
                Character.CharacterNode.LoadBackgroundAnimation(Ani, .1f, true);
        }

        /// <summary>
        /// The cast requires Instance to have been set to a WalkState; otherwise it throws.
        /// </summary>
        public static AnimationInfo CurrentRunAni { get { return ((WalkState)Instance).SubCurrentRunAni; } }
        public AnimationInfo SubCurrentRunAni { get { return Anis[CurrentLevel]; } }

        public override void ButtonDown(UserInputButtons Button)
        {
            // The standard handler is passed true from level 2 upward.
            ButtonDownStd(Button, (CurrentLevel > 1));

            switch (Button)
            {
                case UserInputButtons.RT: IncrLevelCheck(); break;
            }
        }

        protected override void SetInitialValues()
        {
            base.SetInitialValues();

            // Speeds and Anis must have the same length: IncrLevelCheck caps the level by
            // Anis.Length, but movement indexes Speeds with it.
            Speeds = new float[6] { 5f, 10f, 20f, 30f, 50f, 80f };

            Anis = new AnimationInfo[6] { 
                new AnimationInfo(new GameObjects.EntityNameStruct(
                    "walk_basic", "fr33_test\\Used"),0, 0, 1.0f),

                new AnimationInfo(new GameObjects.EntityNameStruct(
                    "run_speed1_center", "fr33_test\\Used"),0, 0, 1.0f),

                new AnimationInfo(new GameObjects.EntityNameStruct(
                    "run_speed2_center", "fr33_test\\Used"),0, 0, 1.0f),

                new AnimationInfo(new GameObjects.EntityNameStruct(
                    "run_speed3_center", "fr33_test\\Used"),0, 0, 1.5f),

                new AnimationInfo(new GameObjects.EntityNameStruct(
                    "run_speed4_center", "fr33_test\\Used"),0, 0, 2.0f),

                new AnimationInfo(new GameObjects.EntityNameStruct(
                    "run_speed5_center", "fr33_test\\Used"),0, 0, 3.0f),                
            };
        }
    }
}
