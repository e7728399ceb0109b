/*
 * Turns the character smoothly toward GoalDirection over a fixed 0.3 seconds, taking the shorter
 * way round, and then hands control to the walk state. OnStateEnter works out the signed total
 * turn and a constant angular rate. Each Animate call advances the facing angle by that rate and
 * bends the spine and neck bones in a triangle-shaped pulse that peaks halfway through.
 * OnStateExit clears those bends.
 */
using System;
using GameObjects;
using Utilities;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using Base3DWrappers;

namespace GameObjectCollections.CharacterController.Fr33
{
    /// <summary>
    /// This state occurs when the player input direction and the direction Freddie is facing form an angle greater than
    /// 90 degrees
    /// </summary>
    public class Turn180State : Fr33BaseState
    {
        /// <summary>
        /// Read once in OnStateEnter as the direction to end up facing; only its horizontal angle
        /// is used.
        /// </summary>
        public static Vector3Class GoalDirection = Vector3Class.Create();
        /// <summary>
        /// Indexes into ExtraBoneRotations for the two bones bent during the turn; OnStateExit
        /// zeroes the same pair.
        /// </summary>
        const int SpineBone = 5;
        const int NeckBone = 95;

        public static Fr33BaseState Instance;
        AnimationTimeDelegateF TurnFinishedDel;

        protected AnimationInfo TurnAni;
        float CurrentAngle;
        float AngleStep;
        float AniTimer;
        float AniTime;

        public Turn180State(GameInstance GameInstance, GameCharacter Character)
            : base(GameInstance, Character, "Turn180") { }

        protected override void SetInstance(Fr33BaseState Value) { Instance = Value; }

        public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            Character.CharacterNode.LoadBackgroundAnimation(TurnAni, 0.1f, true);

            CurrentAngle = Rotation.Horizantal_Rotation(((GameBody)Character.CharacterNode).FacingDirection);
            float totalAngleChange; float horizontalRot = Rotation.Horizantal_Rotation(GoalDirection);
            // If the normalized difference exceeds PI, subtracting a full circle picks the shorter
            // direction: a difference of 3π/2 becomes −π/2, a quarter turn the other way.
            totalAngleChange = Rotation.NormalizeAngle(horizontalRot - CurrentAngle);
            if (totalAngleChange > FloatMath.PI)
                totalAngleChange = -2 * FloatMath.PI + totalAngleChange;

            // A constant rate in radians per second, so the steps summed over AniTime seconds
            // equal the whole turn; e.g. π over 0.3 s gives about 10.5 rad/s. AniTime comes from
            // SetInitialValues and must be non-zero here.
            AngleStep = totalAngleChange / AniTime;
            AniTimer = AniTime;
        }

        public override void OnStateExit()
        {
            base.OnStateExit();

            // Zeroing the extra bends keeps them from carrying over into the next state.
            Character.CharacterNode.ExtraBoneRotations[SpineBone].SetValue(0, 0, 0);
            Character.CharacterNode.ExtraBoneRotations[NeckBone].SetValue(0, 0, 0);
        }


        void OnTurnFinished()
        {
            stateTransition = WalkState.Instance;
            stateFinished = true;
        }

        /// <summary>
        /// Empty and without a base call, so button presses do nothing while the turn plays.
        /// </summary>
        public override void ButtonDown(UserInputButtons Button) { }


        public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            AniTimer -= SecondsElapsed;
            // The finish is only flagged here; the rest of this frame still runs.
            if (AniTimer < 0)
                OnTurnFinished();

            // Triangle pulse over the turn: 0 when AniTimer equals AniTime, 1 at AniTime/2, and 0
            // again at zero; e.g. with AniTime 0.3 and AniTimer 0.225 it is 1 − 2·0.25 = 0.5.
            float amplitude = 1 - 2 * Math.Abs((AniTimer - AniTime / 2) / AniTime);
            // Scaled to a peak of 0.5 and signed like AngleStep, so the bend follows the turn
            // direction.
            amplitude = 0.5f * Math.Sign(AngleStep) * (amplitude);

            Character.CharacterNode.ExtraBoneRotations[SpineBone].SetValue(amplitude, 0, 0);
            Character.CharacterNode.ExtraBoneRotations[NeckBone].SetValue(amplitude, 0, 0);

            // The facing angle is integrated from the constant step. tempV is the scratch vector
            // shared from the base state and receives the unit facing vector for this angle.
            CurrentAngle += AngleStep * SecondsElapsed;
            Rotation.GetXZFacingVector(CurrentAngle, 1, tempV);

            ((GameBody)Character.CharacterNode).SetFacingDirection_AniThread(tempV);

            FallingCheck();
        }

        protected override void SetInitialValues()
        {
            TurnFinishedDel = new AnimationTimeDelegateF(OnTurnFinished);
            base.SetInitialValues();

            // Turn duration in seconds, used both for AngleStep and for the bend pulse.
            AniTime = 0.3f;
            TurnAni = new AnimationInfo(new EntityNameStruct("walk_basic", "fr33_test\\Used"), 0, 0, 1);
        }

    }
}
