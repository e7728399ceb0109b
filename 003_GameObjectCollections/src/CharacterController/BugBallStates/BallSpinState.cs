/*
 * Drives a bug character's spin before it throws the bubble it is holding. OnStateEnter plays the
 * idle animation, saves the node's transform, resets BugCharacter.SpinTimer and picks a spin
 * direction. Each Animate call advances that timer and rotates the saved transform about Z. When
 * the timer passes its cap, Animate presses B itself, which moves the state to FallingState.
 * Leaving the state for any reason runs Launch, which reads the same timer to aim a force at the
 * connected bubble, restores the character's physics and transforms, and plays a random spike
 * sound. SetInitialValues must run before any of this, because it creates IdleAni and SpikeSounds.
 */
using System;
using Base3DWrappers;
using MadMan3DPhysics;
using GameObjects;
using GameObjects.Entity;
using Utilities;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjectCollections;

namespace GameObjectCollections.CharacterController.BugBallStates
{
    public class BallSpinState : BaseState
    {
        protected GameObjects.SoundWrapper[] SpikeSounds;
        GameObjects.SoundWrapper SpikeSound_Current;

        /// <summary>
        /// Set on entry and used to negate the spin angle, so the ball turns the other way when the
        /// character faces against its PositionType.
        /// </summary>
        bool ReverseSpin;

        GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo IdleAni;
        /// <summary>
        /// Transform captured on entry; every frame's rotation is built from it, so turns never
        /// pile up, and Launch puts it back.
        /// </summary>
        MatrixClass NonScaledTransform = MatrixClass.Create();



        public static int StateIndex_Static = 7;
        public override int StateIndex
        {
            get { return StateIndex_Static; }
        }
        /// <summary>
        /// Seconds per full turn; Animate overwrites it with 0.4 every frame, and Launch divides by
        /// the value it holds at that time.
        /// </summary>
        public float SpinPeriod = 5;

        public BallSpinState(GameObjects.GameInstance GameInstance, GameCharacter Character)
            : base(GameInstance, Character, "BallSpin")
        {
        }


        public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {

            base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);



            Character.CharacterNode.LoadBackgroundAnimation(IdleAni, 0.2f, true);
            // Later frames rotate this saved copy, not the node's current transform, so each
            // frame's angle is absolute.
            NonScaledTransform.SetValue(Character.CharacterNode.NonScaledTransform);
            // Launch reads this timer after exit, so it must start from zero here.
            BugCharacter.SpinTimer = 0;

            // For example, a Positive bug with FacingDirection.Z = -1 spins in reverse, and so
            // does a Negative bug with Z = 1; Z = 0 never reverses.
            ReverseSpin = (BugCharacter.PositionType == Bug.PositionTypes.Positive && Character.CharacterNode.FacingDirection.Z < 0) ||
                (BugCharacter.PositionType == Bug.PositionTypes.Negative && Character.CharacterNode.FacingDirection.Z > 0);
        }

        /// <summary>
        /// Recurses up the ParentObject links until it reaches a Bubble and returns it.
        /// </summary>
        Bubble FindBubble(GameObject GO)
        {
            if (GO is Bubble)
                return (Bubble)GO;
            else
                return FindBubble(GO.ParentObject);
        }
        /// <summary>
        /// Launch runs on every exit from this state, not only on the timed one.
        /// </summary>
        public override void OnStateExit()
        {
            base.OnStateExit();

            Launch();
        }

        public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            SpinPeriod = .4f;


            BugCharacter.SpinTimer += SecondsElapsed;

            float MinAngle = FloatMath.PI / 4;
            // With SpinPeriod 0.4 this is 0.8 + (π/4)·0.4/(2π) = 0.8 + 0.05 = 0.85 seconds, which
            // is two full turns plus 45 degrees.
            float indexStart = 2 * SpinPeriod + MinAngle * SpinPeriod / (2 * FloatMath.PI);

            if (BugCharacter.SpinTimer > indexStart)
            {
                // The timer is clamped to the cap so that Launch computes its throw angle from the
                // cap exactly. Pressing B sets FallingState as the next state, and the return
                // skips this frame's rotation.
                BugCharacter.SpinTimer = indexStart;
                ButtonDown(UserInputButtons.B);

                return;
            }


            // For example, a timer of 0.2 with a period of 0.4 gives π, which is half a turn.
            float Angle = (2 * FloatMath.PI * BugCharacter.SpinTimer / SpinPeriod);
            if (ReverseSpin)
                Angle = -Angle;

            // The Z rotation is composed with the saved entry transform and applied as the node's
            // new unscaled transform.
            GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_RotationZ(Angle);
            GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_Multiply(GlobalTempValues.AnimateThread.TempMatrix_1, NonScaledTransform);
            Character.CharacterNode.SetNonScaledTransform(GlobalTempValues.AnimateThread.TempMatrix_1);
        }

        /// <summary>
        /// Only B does anything here; Animate also calls this method to end the spin.
        /// </summary>
        public override void ButtonDown(UserInputButtons Button)
        {
            if (UserInputButtons.B == Button)
            {
                stateTransition = States[FallingState.StateIndex_Static];
                stateFinished = true;
            }
        }

        void Launch()
        {
            BugCharacter.SpikePM();

            SuperJumpState jumpState = (SuperJumpState)States[SuperJumpState.StateIndex_Static];

            GameInstance.Scene.CameraShake(BugCharacter.SpikeShake);
            // Vibration happens only when the bug has a controller index of zero or more.
            if (BugCharacter.ControllerIndex >= 0)
            {
                GameInstance.Scene.Vibrate(BugCharacter.SpikeVibrate);
            }



            // The bubble is detached, both bodies are made to respond to other bodies again, and
            // the bubble is unfrozen so the force below can move it.
            BugCharacter.ConnectedBubble.Disconnect();

            BugCharacter.ConnectedBubble.PhysicsBody.AffectedByOtherBodies = true;
            BugCharacter.CharacterNode.PhysicsBody.AffectedByOtherBodies = true;

            BugCharacter.ConnectedBubble.PhysicsBody.UnFreeze();

            BugCharacter.ConnectedBubble.PhysicsBody.GetGravityVector(tempV);

            // At the cap (timer 0.85, period 0.4) this is -4.25π; it is negated when the character
            // is at negative Z, then shifted by a quarter turn.
            float Angle = -2 * FloatMath.PI * BugCharacter.SpinTimer / SpinPeriod;

            if (Character.CharacterNode.Position.Z < 0)
                Angle = -Angle;

            Angle -= FloatMath.PI / 2;


            // Rotates the +Z unit vector about X, so the throw direction lies in the YZ plane.
            GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_RotationX(Angle);

            tempV.SetValue(0, 0, 1);
            tempV.TransformNormal(GlobalTempValues.AnimateThread.TempMatrix_1);


            // The force is scaled by the bubble's mass, so heavier bubbles get a proportionally
            // larger push.
            float Magnitude = 3000f * BugCharacter.ConnectedBubble.Mass;

            tempV.SetAs_Multiply(tempV, ref Magnitude);
            BugCharacter.ConnectedBubble.PhysicsBody.AddForce(tempV);

            // Hands the character back to physics and restores the mesh and unscaled transforms
            // that were replaced during the spin.
            Character.CharacterNode.PhysicsBody.EmptyOverride = false;
            Character.CharacterNode.PhysicsBody.UnFreeze();
            Character.CharacterNode.MeshTransform.SetValue(BugCharacter.BkpMeshTransform);
            Character.CharacterNode.SetNonScaledTransform(NonScaledTransform);


            // Random.Next(Length) picks an index from 0 to 9. Reset restarts the sound if it was
            // already playing.
            SpikeSound_Current = SpikeSounds[BaseState.Random.Next(SpikeSounds.Length)];
            SpikeSound_Current.Reset();
            SpikeSound_Current.Play(false);

        }

        /// <summary>
        /// Creates the idle animation and the ten spike sounds; OnStateEnter, Launch and Dispose
        /// all depend on them.
        /// </summary>
        protected override void SetInitialValues()
        {
            base.SetInitialValues();

            IdleAni = new AnimationInfo(new EntityNameStruct("grab_ball", BugCharacter.AniName), 0, 0, 1);

            BugCharacter.CharacterNode.LoadAnimationIntoMemory(IdleAni.Animation);

            SpikeSounds = new GameObjects.SoundWrapper[] {
                new GameObjects.SoundWrapper(GameInstance, new EntityNameStruct("bug_spike_1", "Bugs")),
                new GameObjects.SoundWrapper(GameInstance, new EntityNameStruct("bug_spike_2", "Bugs")),
                new GameObjects.SoundWrapper(GameInstance, new EntityNameStruct("bug_spike_3", "Bugs")),
                new GameObjects.SoundWrapper(GameInstance, new EntityNameStruct("bug_spike_4", "Bugs")),
                new GameObjects.SoundWrapper(GameInstance, new EntityNameStruct("bug_spike_5", "Bugs")),
                new GameObjects.SoundWrapper(GameInstance, new EntityNameStruct("bug_spike_6", "Bugs")),
                new GameObjects.SoundWrapper(GameInstance, new EntityNameStruct("bug_spike_7", "Bugs")),
                new GameObjects.SoundWrapper(GameInstance, new EntityNameStruct("bug_spike_8", "Bugs")),
                new GameObjects.SoundWrapper(GameInstance, new EntityNameStruct("bug_spike_9", "Bugs")),
                new GameObjects.SoundWrapper(GameInstance, new EntityNameStruct("bug_spike_10", "Bugs"))
            };
        }

        /// <summary>
        /// Disposes each spike sound created in SetInitialValues.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            for (int i = 0; i < SpikeSounds.Length; i++)
            {
                SpikeSounds[i].Dispose();
            }
        }

    }
}
