/*
 * Runs a Fr33 character's slide. On entry it starts a pre-slide foreground animation with a
 * completion callback, queues the slide animation, resets the countdown and fixes a goal velocity
 * along the facing direction. Each Animate call drives that velocity while the character is
 * grounded and ends in SlideCrashState at once on hitting a wall. Only after the pre-slide
 * callback does running out of time or releasing X lead to PostSlideState. Leaving the state turns
 * off the motion effect.
 */
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using MadMan3DPhysics;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
using Base3DWrappers;
using GameObjectCollections;
using GameObjectCollections.CharacterController;


namespace GameObjectCollections.CharacterController.Fr33
{
    public class SlideState : Fr33BaseState
    {
        /// <summary>
        /// Filled through SetInstance; other states name this state through it, as this one names
        /// SlideCrashState.Instance and PostSlideState.Instance.
        /// </summary>
        public static Fr33BaseState Instance;
        protected override void SetInstance(Fr33BaseState Value)
        {
            Instance = Value;
        }

        /// <summary>
        /// Counts down from MaxSlideTime in every Animate call, including during the pre-slide.
        /// </summary>
        protected float SlideTimer;


        /// <summary>
        /// Only OnPreSlideFinished sets this, and OnStateEnter clears it again.
        /// </summary>
        bool PreSlideFinished = false;

        /// <summary>
        /// Created once in SetInitialValues and passed to the animation on each entry.
        /// </summary>
        AnimationTimeDelegateF PreSlideFinishedDel;
        protected AnimationInfo PreSlideAni, SlideAni;
        protected float MaxSlideTime;
        protected float SlideSpeed;



        Vector3Class GoalVelocity = Vector3Class.Create();


        public SlideState(GameObjects.GameInstance GameInstance, GameCharacter Character)
            : base(GameInstance, Character, "Slide")
        { }

        public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            Character.CharacterNode.LoadForegroundAnimation(PreSlideAni, 0, 0, PreSlideFinishedDel, float.MaxValue);
            Character.CharacterNode.LoadBackgroundAnimation(SlideAni, 0, false);
            SlideTimer = MaxSlideTime;

            PreSlideFinished = false;

            // GoalVelocity is used as scratch first. For example, a velocity of (3, -5, 4) becomes
            // (3, 0, 4), with length 5; adding SlideSpeed 100 gives 105, and the facing direction
            // is then scaled by 105.
            Character.CharacterNode.GetVelocity(GoalVelocity);
            GoalVelocity.Y = 0;
            float Magnitude = 0;
            Vector3Class.Length(GoalVelocity, out Magnitude);
            Magnitude += SlideSpeed;
            Character.CharacterNode.GetFacingDirection(GoalVelocity);
            GoalVelocity.SetAs_Multiply(GoalVelocity, ref Magnitude);
        }

        public override void OnStateExit()
        {
            base.OnStateExit();
            Fr33Character.MotionEffectDeactivate();
        }
        void OnPreSlideFinished()
        {
            PreSlideFinished = true;
        }

        protected override bool NoCapsulePhysics
        {
            get { return false; }
        }

        public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);



            FallingCheck();
            // Goal velocity is applied only while on the ground; in the air the slide does not
            // push.
            if (Fr33Character.IsOnGround(false))
            {
                Character.SetGoalVelocityXZ(GoalVelocity, 1);
            }

            SlideTimer -= SecondsElapsed;

            // A wall hit ends the slide even before the pre-slide animation has finished.
            if (Fr33Character.IsAgainstWall)
            {
                stateTransition = SlideCrashState.Instance;
                stateFinished = true;
                return;
            }

            // Until the pre-slide finishes, neither the timer nor releasing X can end the slide.
            if (!PreSlideFinished)
                return;

            if (SlideTimer < 0 || !Character.ButtonIsDown(UserInputButtons.X))
            {
                stateTransition = PostSlideState.Instance;
                stateFinished = true;
                return;
            }
        }

        /// <summary>
        /// Sets up the animations, a one-second slide limit, the extra speed of 100 and the
        /// callback delegate used on entry.
        /// </summary>
        protected override void SetInitialValues()
        {
            base.SetInitialValues();

            PreSlideAni = new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo(new GameObjects.EntityNameStruct("slide_center", "fr33_test\\Used"), .7f, 1, 1);
            SlideAni = new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo(new GameObjects.EntityNameStruct("slide_center", "fr33_test\\Used"), 1, 1, 1);
            MaxSlideTime = 1;

            SlideSpeed = 100;

            PreSlideFinishedDel = new AnimationTimeDelegateF(OnPreSlideFinished);
        }
    }
}
