/*
 * Runs the bug character's ordinary jump. On entry it switches the physics body to in-air gravity
 * and zero friction, starts the jump intro and idle animations, and plays one of five jump sounds
 * at random. Each Animate call keeps an upward goal velocity for at least MinJumpTime, and for as
 * long as A is held, up to MaxJumpTime, after which it calls FallingCheck. Once the intro callback
 * has fired, a grounded body with no upward speed moves the state to Idle. An A press switches to
 * Hover, and OnStateExit restores on-ground gravity and the friction saved on entry.
 */
using System;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using Base3DWrappers;
using GameObjects;
using MadMan3DPhysics;
using GameObjects.Entity;
using Utilities;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;


namespace GameObjectCollections.CharacterController.BugBallStates
{
    public class JumpState : BaseState
    {
        /// <summary>
        /// Index of this state in the shared States table, which other states use to request a
        /// transition here.
        /// </summary>
        public static int StateIndex_Static = 0;
        public override int StateIndex { get { return StateIndex_Static; } }

        protected AnimationInfo JumpIntroAni;
        protected AnimationInfo JumpIdleAni;
        protected float MaxJumpTime;
        protected float JumpTimer;
        protected float MinJumpTime;
        /// <summary>
        /// JumpSpeed and JumpAcc are static, so every JumpState shares them, and each
        /// SetInitialValues call writes the same 30 and 5 over them.
        /// </summary>
        public static float JumpSpeed;
        public static float JumpAcc;
        protected float AnalogueResponseSpeed;
        private AnimationTimeDelegateF IntroFinishedDel;
        protected float IntroFinishedTime;
        private SoundWrapper JumpSound_Current;
        protected SoundWrapper[] JumpSounds;
        /// <summary>
        /// Body friction saved on entry and put back on exit, because the jump itself runs with
        /// zero friction.
        /// </summary>
        private float Friction;

        protected bool IntroFinished;
        private Vector3Class GoalVelocity = Vector3Class.Create();

        public JumpState(GameInstance GameInstance, GameCharacter Character) : base(GameInstance, Character, "Jump") { }

        public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
            BugCharacter.HoverLock = false;

            BugCharacter.JumpPM();
            tempV.SetValue(0f, InAirGravity, 0f);
            Character.CharacterNode.PhysicsBody.SetGravityVector(tempV);
            Friction = Character.CharacterNode.PhysicsBody.Friction;
            Character.CharacterNode.PhysicsBody.Friction = 0f;

            // The callback sets IntroFinished, and until it fires Animate skips the landing test,
            // so ground contact at take-off is not read as a landing.
            Character.CharacterNode.LoadForegroundAnimation(JumpIntroAni, AStickMinFilter, 0f, IntroFinishedDel, IntroFinishedTime);
            Character.CharacterNode.LoadBackgroundAnimation(JumpIdleAni, 0, false);

            JumpTimer = 0f;

            Character.CharacterNode.GetVelocity(GoalVelocity);
            GoalVelocity.Y = 0f;

            IntroFinished = false;

            // Play the Sound
            JumpSound_Current = JumpSounds[Random.Next(JumpSounds.Length)];
            // Reset comes before Play so that a sound reused from an earlier jump starts from its
            // beginning.
            JumpSound_Current.Reset();
            JumpSound_Current.Play(false);
        }

        protected void OnIntroFinished()
        {
            IntroFinished = true;
        }

        public override void OnStateExit()
        {
            base.OnStateExit();
            tempV.SetValue(0f, OnGroundGravity, 0f);
            Character.CharacterNode.PhysicsBody.SetGravityVector(tempV);
            Character.CharacterNode.PhysicsBody.Friction = Friction;
        }

        private void OnLand()
        {
            stateTransition = States[IdleState.StateIndex_Static];
            stateFinished = true;
        }

        public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            GoalVelocity.SetValue(0f, 0f, 0f);

            base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);


            // See if Jump Continues
            if (JumpTimer < MaxJumpTime)
            {
                // The timer only advances while it is under MaxJumpTime. At 60 frames per second
                // (about 0.0167 s each), it passes 0.3 after 18 frames, and the upward push then
                // stops for the rest of the state.
                JumpTimer += SecondsElapsed;
                // Before MinJumpTime the push holds whether or not the button is down, so a short
                // tap still gives a minimum jump; after that it lasts only while A is held.
                if (JumpTimer < MinJumpTime || Character.ButtonIsDown(UserInputButtons.A))
                {
                    Character.CharacterNode.PhysicsBody.GetGravityVector(tempV);
                    float force = 1.5f * Character.CharacterNode.PhysicsBody.Mass * (JumpSpeed - tempV.Y);
                    tempV.X = 0;
                    tempV.Z = 0;
                    tempV.Y = force;

                    // Targets an upward speed of JumpSpeed (30), with JumpAcc (5) passed as the
                    // second argument.
                    Character.SetGoalVelocityY(JumpSpeed, JumpAcc);
                }
            }
            // The rising phase ends once A is up after the minimum time, or once the maximum time
            // has passed. Because the timer stops advancing, this test stays true, and
            // FallingCheck is called on every later frame.
            if ((JumpTimer > MinJumpTime && Character.ButtonIsDown(UserInputButtons.A) == false) || JumpTimer > MaxJumpTime)
                FallingCheck(0f);

            AnalogueStickVelocityUpdate(AnalogStick_L, AnalogueResponseSpeed, GoalVelocity);

            if (!IntroFinished) return;

            Character.CharacterNode.GetVelocity(tempV);
            // Landing needs both non-positive vertical velocity and ground contact, so touching
            // ground while still rising does not end the jump.
            if (tempV.Y <= 0f && BugCharacter.isOnGround)
                OnLand();
        }

        public override void ButtonDown(UserInputButtons Button)
        {
            base.ButtonDown(Button);
            switch (Button)
            {
                case UserInputButtons.A:
                    // Any A press delivered to this state ends the jump in favour of Hover, while
                    // Animate only reads A as held.
                    stateTransition = States[HoverState.StateIndex_Static];
                    stateFinished = true;
                    break;

            }
        }

        protected override void SetInitialValues()
        {
            base.SetInitialValues();
            JumpIntroAni = new AnimationInfo(new EntityNameStruct("jump", BugCharacter.AniName), 0f, 0.4f, 1f);
            JumpIdleAni = new AnimationInfo(new EntityNameStruct("idle", BugCharacter.AniName), 0f, 0f, 1f);
            BugCharacter.CharacterNode.LoadAnimationIntoMemory(JumpIntroAni.Animation);
            BugCharacter.CharacterNode.LoadAnimationIntoMemory(JumpIdleAni.Animation);

            AnalogueResponseSpeed = 10f;
            // Ties the minimum push time to the inherited analogue filter value, which is also the
            // time passed with the intro animation in OnStateEnter.
            MinJumpTime = AStickMinFilter;
            MaxJumpTime = 0.3f;
            JumpSpeed = 30f;
            JumpAcc = 5f;

            IntroFinishedDel = OnIntroFinished;
            // Time passed along with the callback when the intro animation is loaded in
            // OnStateEnter.
            IntroFinishedTime = 0.01f;

            JumpSounds = new SoundWrapper[] { 
                new SoundWrapper(GameInstance, new EntityNameStruct("bug_jump_1", "Bugs")), 
                new SoundWrapper(GameInstance, new EntityNameStruct("bug_jump_2", "Bugs")), 
                new SoundWrapper(GameInstance, new EntityNameStruct("bug_jump_3", "Bugs")),
                new SoundWrapper(GameInstance, new EntityNameStruct("bug_jump_4", "Bugs")),
                new SoundWrapper(GameInstance, new EntityNameStruct("bug_jump_5", "Bugs"))
            };
        }


        public override void Dispose()
        {
            base.Dispose();
            // Releases each of the five jump sounds created in SetInitialValues.
            for (int x = 0; x < JumpSounds.Length; x++)
                JumpSounds[x].Dispose();
        }
    }
}
