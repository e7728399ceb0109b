/*
 * Drives a hover move for a Bug character. On entry it swaps in the in-air gravity, starts a
 * looping fly animation, calls the Bug's hover start hooks and plays one randomly chosen sound.
 * Each frame it then bobs the vertical goal velocity and holds the horizontal goal velocity at
 * zero. The state ends into IdleState on touching ground, or into FallingState once the hover
 * timer runs out or the A button is released, and exit undoes the gravity, hooks and sound.
 * SetInitialValues must have built HoverAni and HoverSounds before any entry, since OnStateEnter
 * reads both.
 */
using System;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
using MadMan3DPhysics;
using Utilities;
using Base3DWrappers;
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;
using GameObjectCollections.CharacterController.BugBallStates;

namespace GameObjectCollections.CharacterController.BugBallStates
{
    public class HoverState : BaseState
    {
        /// <summary>
        /// Index under which this state sits in the States table, the same way this class reaches
        /// IdleState and FallingState through their StateIndex_Static.
        /// </summary>
        public static int StateIndex_Static = 9;
        public override int StateIndex { get { return HoverState.StateIndex_Static; } }
        public HoverState(GameInstance GameInstance, GameCharacter Character)
            : base(GameInstance, Character, "Hover")
        { }
        
        protected AnimationInfo HoverAni;
        protected float HoverTime;
        float HoverTimer;
        protected SoundWrapper[] HoverSounds;
        SoundWrapper HoverSound_Current;

        float BurstTimer;

        public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            tempV.SetValue(0, InAirGravity, 0);
            this.Character.CharacterNode.PhysicsBody.SetGravityVector(tempV);

            // HoverTime is set before the vibration call and the timer below read it, so both run
            // for the same 1.5 seconds.
            this.HoverTime = 1.5f;

            // SpeedTweak is written on the shared AnimationInfo before the clip is loaded below,
            // so the fly clip is loaded with this value.
            this.HoverAni.SpeedTweak = 5;

            base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            this.Character.CharacterNode.LoadBackgroundAnimation(this.HoverAni, .1f, true);

            this.HoverTimer = HoverTime;

            this.BurstTimer = 0;

            ((Bug)Character).BeginHoverPM();

            ((Bug)Character).BeginHoverVibrate(HoverTime);

            // Random.Next(5) returns 0 to 4, so any of the five sounds can be picked; the pick is
            // kept so OnStateExit stops the same one.
            HoverSound_Current = this.HoverSounds[Random.Next(this.HoverSounds.Length)];
            HoverSound_Current.Reset();
            HoverSound_Current.Play(false);
        }

        public override void OnStateExit()
        {
            base.OnStateExit();

            ((Bug)Character).EndHoverPM();
            ((Bug)Character).EndHoverVibrate();

            // Exit writes the on-ground gravity rather than whatever gravity was active before
            // entry.
            tempV.SetValue(0, OnGroundGravity, 0);
            this.Character.CharacterNode.PhysicsBody.SetGravityVector(tempV);


            HoverSound_Current.Stop();
        }
        private void OnLand()
        {
            stateTransition = States[IdleState.StateIndex_Static];
            stateFinished = true;
        }

        public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            Bug fbCharacter = (Bug)this.Character;
            // The ground check runs before any goal velocity is set, so no hover velocity is
            // applied on the landing frame.
            if (fbCharacter.isOnGround)
            {
                OnLand();
                return;
            }

            BurstTimer += SecondsElapsed;
            float BurstTime = .5f;
            // The bob has a 0.5 second period and ranges from 0 to 4, so it never pulls downward;
            // for example BurstTimer 0.125 gives 2*(1+1)=4, 0.25 gives 2 and 0.375 gives 0.
            float speed = 2 * (1 + FloatMath.Sin(FloatMath.PI * 2 * BurstTimer / BurstTime));
            this.Character.SetGoalVelocityY(speed, 1.5f);

            tempV.SetValue(0, 0, 0);
            this.Character.SetGoalVelocityXZ(tempV, 2);

            // The timer drops only after the velocities are set, so the exiting frame still
            // applies them; releasing A ends the hover at once even with time left.
            HoverTimer -= SecondsElapsed;
            if (HoverTimer < 0 || !this.Character.ButtonIsDown(UserInputButtons.A))
            {
                stateTransition = States[FallingState.StateIndex_Static];
                stateFinished = true;
                return;
            }
        }

        public override void ButtonDown(UserInputButtons Button)
        {
            base.ButtonDown(Button);
        }

        protected override void SetInitialValues()
        {
            base.SetInitialValues();

            this.HoverAni = new AnimationInfo(
                new EntityNameStruct("fly", BugCharacter.AniName), 0f, 0f, 1
                );
            BugCharacter.CharacterNode.LoadAnimationIntoMemory(HoverAni.Animation);

            this.HoverSounds = new SoundWrapper[5]{
                new SoundWrapper(GameInstance, new EntityNameStruct("bug_hover_1", "Bugs")),
                new SoundWrapper(GameInstance, new EntityNameStruct("bug_hover_2", "Bugs")),
                new SoundWrapper(GameInstance, new EntityNameStruct("bug_hover_3", "Bugs")),
                new SoundWrapper(GameInstance, new EntityNameStruct("bug_hover_4", "Bugs")),
                new SoundWrapper(GameInstance, new EntityNameStruct("bug_hover_5", "Bugs"))
            };
        }

        public override void Dispose()
        {
            base.Dispose();
            // Disposes each of the five sounds built in SetInitialValues.
            for (int x = 0; x < this.HoverSounds.Length; x++)
                this.HoverSounds[x].Dispose();
        }
    }
}
