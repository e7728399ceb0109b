/*
 * Runs the bug's super jump, driving the body straight up at JumpSpeed with a zero horizontal goal
 * while flipping the mesh half a turn about X over FlipTime. OnCollisionBegin decides how the jump
 * ends. Touching a body with positive mass whose top-level parent is a BubbleCollection records it
 * as the connected bubble and picks BallSpin or SuperBallSpin according to Energized. Any other
 * body arms a short roof pause, but only once the intro has finished. During that pause, an A or B
 * press within MaxJumpPressTime leads to ReverseSpike; otherwise Falling follows. On exit, Finale
 * either latches the bubble to the frozen character or restores the saved mesh transform.
 */
using System;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using Base3DWrappers;
using GameObjects;
using MadMan3DPhysics;
using GameObjects.Entity;
using Utilities;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;


namespace GameObjectCollections.CharacterController.BugBallStates
{
    public class SuperJumpState : BaseState
    {
        public static int StateIndex_Static = 6;
        public override int StateIndex { get { return StateIndex_Static; } }

        protected bool IntroFinished;
        private AnimationTimeDelegateF IntroFinishedDel;
        private MatrixClass BubbleConnectionOffset = MatrixClass.Create();
        /// <summary>
        /// Seconds of flip so far, clamped to FlipTime; this drives the mesh rotation angle.
        /// </summary>
        private float FlipTimer;
        private static float HitRoofTime { get { return 0.2f; } }
        /// <summary>
        /// A value of -1 means no roof hit. A hit sets it to HitRoofTime, and Animate counts it
        /// down from there. OnCollisionBegin ignores further contacts while it is 0 or above.
        /// </summary>
        private float HitRoofTimer;
        private static float MaxJumpPressTime { get { return 0.2f; } }
        /// <summary>
        /// A value of -1 means no recent press. An A or B press sets it to MaxJumpPressTime and
        /// Animate counts it down, so a press up to 0.2 s before the roof hit, or during the pause,
        /// still counts.
        /// </summary>
        private float JumpPressTimer;
        private SoundWrapper JumpSound_Current;

        protected AnimationInfo JumpIntroAni;
        protected AnimationInfo JumpIdleAni;
        protected float JumpSpeed;
        /// <summary>
        /// Animate sets this to 0.2 on every call, so the 0.1 here only holds before the first
        /// frame.
        /// </summary>
        private float FlipTime = 0.1f;
        protected float IntroFinishedTime;

        protected SoundWrapper[] JumpSounds;

        public SuperJumpState(GameInstance GameInstance, GameCharacter Character) : base(GameInstance, Character, "SuperJump") { }

        public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            // IntroFinishedDel sets IntroFinished, which gates the roof pause in OnCollisionBegin.
            Character.CharacterNode.LoadForegroundAnimation(JumpIntroAni, AStickMinFilter, 0f, IntroFinishedDel, IntroFinishedTime);
            Character.CharacterNode.LoadBackgroundAnimation(JumpIdleAni, 0, false);

            BugCharacter.SuperJumpPM();

            IntroFinished = false;

            // Play the Sound
            JumpSound_Current = JumpSounds[Random.Next(JumpSounds.Length)];
            JumpSound_Current.Reset();
            JumpSound_Current.Play(false);

            FlipTimer = 0f;

            // Both timers start disarmed at -1, so values left over from an earlier jump cannot
            // trigger a roof stop or a reverse spike.
            HitRoofTimer = -1f;

            JumpPressTimer = -1f;
        }

        protected void OnIntroFinished()
        {
            IntroFinished = true;
        }

        public override void OnStateExit()
        {
            base.OnStateExit();
            Finale();
        }

        public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            if (JumpPressTimer >= 0f)
                JumpPressTimer -= SecondsElapsed;

            // Decelerate when Hitting the roof
            if (HitRoofTimer > 0f)
            {
                // While the roof pause runs, the rest of Animate is skipped, so no upward goal and
                // no further flip are applied. A pending press wins on any frame of the pause;
                // otherwise the state falls once the 0.2 s has run out.
                HitRoofTimer -= SecondsElapsed;
                if (JumpPressTimer >= 0f)
                {
                    stateTransition = States[ReverseSpikeState.StateIndex_Static];
                    stateFinished = true;
                }
                else if (HitRoofTimer <= 0f)
                {
                    stateTransition = States[FallingState.StateIndex_Static];
                    stateFinished = true;
                }
                return;
            }

            // Goal is straight up at JumpSpeed with zero horizontal velocity, each passed 1 as the
            // second argument.
            Character.SetGoalVelocityY(JumpSpeed, 1f);
            tempV.SetValue(0f, 0f, 0f);
            Character.SetGoalVelocityXZ(tempV, 1f);


            // Animate the model
            FlipTime = 0.2f;
            JumpSpeed = 50f;
            // With FlipTime 0.2, after 0.1 s the angle is -PI * 0.1 / 0.2 = -PI/2. From 0.2 s on
            // it stays at -PI, leaving the mesh upside down.
            FlipTimer += SecondsElapsed;
            if (FlipTimer > FlipTime)
                FlipTimer = FlipTime;

            GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_RotationX(-FloatMath.PI * FlipTimer / FlipTime);
            // The rotation is applied on top of the backup transform each frame rather than
            // accumulated, so the angle is always the absolute flip.
            Character.CharacterNode.MeshTransform.SetAs_Multiply(
                GlobalTempValues.AnimateThread.TempMatrix_1, BugCharacter.BkpMeshTransform);
        }

        public override void ButtonDown(UserInputButtons Button)
        {
            base.ButtonDown(Button);
            // This only arms the press timer; the transition itself is decided in Animate while
            // the roof pause runs.
            if (Button == UserInputButtons.A || Button == UserInputButtons.B)
                JumpPressTimer = MaxJumpPressTime;
        }

        public override void OnCollisionBegin(MadMan3DPhysics.Body HitBody, GameObject GameObject, ExtendableArray<ContactInfo> Info)
        {
            base.OnCollisionBegin(HitBody, GameObject, Info);

            // Remote-controlled characters skip all of the collision handling below.
            if (BugCharacter.RemoteControl) return;

            if (HitRoofTimer >= 0f)
                return;

            // Only plain and animated bodies pass, since AsBody is read below.
            if (GameObject.ItemType != GameItemTypes.Body && GameObject.ItemType != GameItemTypes.AnimatedBody) return;
            // Positive mass excludes zero-mass bodies, the same test LookerBug uses when choosing
            // bubbles.
            if (GameObject.AsBody.PhysicsBody.Mass > 0f && GameObject.TopLevelParent is BubbleCollection)
            {
                BugCharacter.ConnectedBubble = GameObject.AsBody;
                if (BugCharacter.Energized)
                {
                    stateTransition = States[SuperBallSpinState.StateIndex_Static];
                    stateFinished = true;
                }
                else
                {
                    stateTransition = States[BallSpinState.StateIndex_Static];
                    stateFinished = true;
                }
            }
            else if (IntroFinished)
                HitRoofTimer = HitRoofTime;
        }

        private void Finale()
        {

            // stateTransition was chosen in OnCollisionBegin. Only the two spin targets need the
            // bubble connection; every other exit just gets its mesh back.
            if (stateTransition == States[BallSpinState.StateIndex_Static] || stateTransition == States[SuperBallSpinState.StateIndex_Static])
            {
                // SetUp_Connection
                BugCharacter.ConnectedBubble.PhysicsBody.Freeze();
                BugCharacter.ConnectedBubble.PhysicsBody.AffectedByOtherBodies = false;
                BugCharacter.CharacterNode.PhysicsBody.AffectedByOtherBodies = false;
                // Places the connection point just inside the bubble's radius along Y; for
                // example, a bounding radius of 2 gives a translation of (0, 1.4, 0).
                BubbleConnectionOffset.SetAs_Translation(0, BugCharacter.ConnectedBubble.PhysicsBody.BoundingRadius - 0.6f, 0f);
                BugCharacter.ConnectedBubble.Connect(Character.CharacterNode.GlobalConnectionSphere, BubbleConnectionOffset);

                // Remote Control the Character
                Character.CharacterNode.PhysicsBody.Freeze();
                // The character body is frozen and marked EmptyOverride, and its mesh is set to
                // the full -PI flip that the jump ends on.
                Character.CharacterNode.PhysicsBody.EmptyOverride = true;

                GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_RotationX(-FloatMath.PI);
                Character.CharacterNode.MeshTransform.SetAs_Multiply(
                    GlobalTempValues.AnimateThread.TempMatrix_1, BugCharacter.BkpMeshTransform);
            }
            else
                Character.CharacterNode.MeshTransform.SetValue(BugCharacter.BkpMeshTransform);
        }

        protected override void SetInitialValues()
        {
            base.SetInitialValues();
            JumpIntroAni = new AnimationInfo(new EntityNameStruct("jump", BugCharacter.AniName), 0f, 0.4f, 1f);
            JumpIdleAni = new AnimationInfo(new EntityNameStruct("idle", BugCharacter.AniName), 0f, 0f, 1f);
            BugCharacter.CharacterNode.LoadAnimationIntoMemory(JumpIntroAni.Animation);
            BugCharacter.CharacterNode.LoadAnimationIntoMemory(JumpIdleAni.Animation);

           // Animate also rewrites this value to 50 on every call.
           JumpSpeed = 50f;

            IntroFinishedDel = OnIntroFinished;
            IntroFinishedTime = 0.01f;

            // Three spike-jump sounds; one is picked at random on each entry, and all are released
            // in Dispose.
            JumpSounds = new SoundWrapper[] { 
                new SoundWrapper(GameInstance, new EntityNameStruct("bug_spikejump_1", "Bugs")), 
                new SoundWrapper(GameInstance, new EntityNameStruct("bug_spikejump_2", "Bugs")), 
                new SoundWrapper(GameInstance, new EntityNameStruct("bug_spikejump_3", "Bugs")) };
        }


        public override void Dispose()
        {
            base.Dispose();
            for (int x = 0; x < JumpSounds.Length; x++)
                JumpSounds[x].Dispose();
        }
    }
}
