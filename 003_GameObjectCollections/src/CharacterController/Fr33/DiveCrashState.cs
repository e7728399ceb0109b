/*
 * Runs a crash sequence for the Fr33 character: a dive-crash clip plays in the foreground over a
 * falling background clip, and its finish callback sets Falling. While Falling is set and the
 * character is airborne, Animate drives it downward. On touching ground it clears Falling and
 * starts a stand-up clip over an idle background. The stand-up clip's finish callback hands
 * control to IdleState, so the state ends only after both clips complete and the character has
 * landed.
 */
namespace GameObjectCollections.CharacterController.Fr33
{
    public class DiveCrashState : Fr33BaseState
    {
        public static Fr33BaseState Instance;

        private GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller.AnimationTimeDelegateF DiveCrashFinishedDel;
        private GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller.AnimationTimeDelegateF StandupFinishedDel;

        /// <summary>
        /// True from the end of the dive-crash clip until the character is found on the ground; it
        /// gates both the downward push and the one-time stand-up switch.
        /// </summary>
        bool Falling;

        protected GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo DiveCrashAni;
        protected GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo FallingAni;
        protected GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo GetUpAni;
        protected GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo IdleAni;

        public DiveCrashState(GameObjects.GameInstance GameInstance, GameCharacter Character)
            : base(GameInstance, Character, "DiveCrash")
        {
        }

        protected override void SetInstance(Fr33BaseState Value)
        {
            Instance = Value;
        }

        public override void OnStateEnter(Base3DWrappers.Vector2Class AnalogStick_L, Base3DWrappers.Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            Character.CharacterNode.LoadForegroundAnimation(DiveCrashAni, 0, 0, DiveCrashFinishedDel);

            Character.CharacterNode.LoadBackgroundAnimation(FallingAni, 0, false);

            // The body is frozen and unfrozen at once in this order, so it ends this step
            // unfrozen.
            Character.CharacterNode.PhysicsBody.Freeze();
            Character.CharacterNode.PhysicsBody.UnFreeze();

            // Cleared on every entry because the same instance is reused; a value left true from
            // an earlier pass would skip straight to the landing check.
            Falling = false;
        }

        public override void OnStateExit()
        {
            base.OnStateExit();
        }

        /// <summary>
        /// Invoked through DiveCrashFinishedDel when the dive-crash clip ends; it only arms the
        /// falling phase and leaves the animation switch to Animate.
        /// </summary>
        private void OnDiveCrashFinished()
        {
            Falling = true;
        }

        /// <summary>
        /// Invoked through StandupFinishedDel when the stand-up clip ends; setting stateFinished
        /// with IdleState.Instance as the target ends the crash sequence.
        /// </summary>
        private void OnStandupFinished()
        {
            stateTransition = IdleState.Instance;
            stateFinished = true;
        }

        public override void Animate(float SecondsElapsed, Base3DWrappers.Vector2Class AnalogStick_L, Base3DWrappers.Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            // Checked before the plain Falling branch, so landing wins on the frame the ground is
            // reached; clearing Falling makes the stand-up load run once rather than on every
            // grounded frame.
            if (Falling && Fr33Character.isOnGround)
            {
                Falling = false;
                Character.CharacterNode.LoadForegroundAnimation(GetUpAni, 0.1f, 0, StandupFinishedDel);
                Character.CharacterNode.LoadBackgroundAnimation(IdleAni, 0, false);
            }
            else if (Falling)
            {
                // Requested again on every airborne frame until isOnGround becomes true.
                Character.SetGoalVelocityY(-35, 1);
            }
        }

        protected override void SetInitialValues()
        {
            base.SetInitialValues();

            // DiveCrashAni and FallingAni use the same clip and differ only in the second
            // constructor argument.
            DiveCrashAni = new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo(new GameObjects.EntityNameStruct("jump_dive_crash", "fr33_test\\Used"), 1);
            FallingAni = new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo(new GameObjects.EntityNameStruct("jump_dive_crash", "fr33_test\\Used"), 2);
            GetUpAni = new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo(new GameObjects.EntityNameStruct("hit_wall_fall_standup", "fr33_test\\Used"));
            IdleAni = new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo(new GameObjects.EntityNameStruct("idle_0", "fr33_test\\Used"));

            // The delegates are built once here and reused on every entry; if this has not run,
            // OnStateEnter and Animate pass null animation info and null callbacks.
            DiveCrashFinishedDel = new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller.AnimationTimeDelegateF(OnDiveCrashFinished);
            StandupFinishedDel = new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller.AnimationTimeDelegateF(OnStandupFinished);
        }

        /// <summary>
        /// Left empty, so button presses are ignored for the whole crash sequence.
        /// </summary>
        public override void ButtonDown(UserInputButtons Button)
        {
        }
    }
}
