/*
 * State machine states for the thorn bug. BaseState finds sibling states through the States array
 * and each state's StateIndex, so transitions pick States[index] instead of static instances. That
 * array must be filled before any state updates or ForceTransition is called. TurnState turns the
 * bug to face the opposite way over half a second by slerping between two orientations built on
 * entry. It holds the bug in place while turning, then hands over to the walk state.
 */
using System;
using Base3DWrappers;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects;
using GameObjectCollections.CharacterController.StateMachine;
using MadMan3DPhysics;
using Utilities;

namespace GameObjectCollections.CharacterController.ThornBugStates
{
    public abstract class BaseState : CharacterState
    {
        protected Vector2Class CurrentAnalogStick = new Vector2Class();
        protected static Random Random = new Random();

        protected const bool UseAnalogueInitialization = false;

        protected const float AStickMinFilter = 0.05f;
        /// <summary>
        /// Shared lookup of the bug's states by StateIndex; each state's index, such as TurnState's
        /// 1, must match its slot.
        /// </summary>
        public BaseState[] States;
        protected bool stateFinished;
        protected BaseState stateTransition;
        public abstract int StateIndex { get; }
        protected Vector3Class tempV = Vector3Class.Create();
        public BaseState(GameInstance GameInstance, GameCharacter Character, string Name) : base(GameInstance, Character, Name)
        {
        }

        public ThornBug BugCharacter => (ThornBug)Character;

        public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            CurrentAnalogStick.SetValue(AnalogStick_L);

            // Cleared so a reused state does not report finished from an earlier run.
            stateFinished = false;
        }
        public override CharacterState StateTransition => stateTransition;
        public override bool StateFinished => stateFinished;

        /// <summary>
        /// Blends like the Fr33 version: direction (1,0,0), speed 2 and GoalVelocity (0,0,3) give a
        /// goal of (2,0,3). Only the last argument to GetGoalDirection differs.
        /// </summary>
        protected void AnalogueStickVelocityUpdate(Vector2Class AnalogStick, float AnalogueResponseSpeed, Vector3Class GoalVelocity)
        {
            Rotation.GetGoalDirection(
                GameInstance.RenderController.Camera.DirectionVector,
                AnalogStick,
                ((RigidBody)Character.CharacterNode.PhysicsBody).XZConstraint,
                AStickMinFilter,
                tempV,
                true);

            if (!tempV.IsEmpty())
            {
                tempV.X = GoalVelocity.X + AnalogueResponseSpeed * tempV.X;
                tempV.Z = GoalVelocity.Z + AnalogueResponseSpeed * tempV.Z;
                tempV.Y = 0;
                Character.SetGoalVelocityXZ(tempV, 1);
            }
            else
                Character.SetGoalVelocityXZ(GoalVelocity, 1);
        }


        /// <summary>
        /// Lets outside code end the current state; an index outside States throws, and the switch
        /// happens when StateFinished is next read.
        /// </summary>
        public void ForceTransition(int NewState)
        {
            stateTransition = States[NewState];
            stateFinished = true;
        }
    }

    public class TurnState : BaseState
    {
        public static int StateIndex_Static = 1;
        /// <summary>
        /// Static scratch shared by all TurnState instances, fully rewritten in each Animate before
        /// use.
        /// </summary>
        private static QuaternionClass tempQ = new QuaternionClass();

        private Vector3Class FinalDirection = Vector3Class.Create();
        private QuaternionClass InitialDirection_Q = new QuaternionClass();
        private QuaternionClass FinalDirection_Q = new QuaternionClass();
        private float TurnTimer;
        private AnimationInfo TurnAni;
        private float TurnTime;
        public override int StateIndex => StateIndex_Static;
        public TurnState(GameInstance GameInstance, GameCharacter Character) : base(GameInstance, Character, "Turn")
        {
        }

        public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            // Set before base.OnStateEnter so the turn length is fixed for this run.
            TurnTime = 0.5f;

            base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            Character.CharacterNode.LoadBackgroundAnimation(TurnAni, .1f, true);
            TurnTimer = 0;

            // The current facing becomes the start orientation; negating it below gives the end
            // orientation, half a turn away.
            Character.CharacterNode.GetFacingDirection(FinalDirection);
            // Reuses the animate-thread scratch matrices; TempMatrix_2 holds the result read on
            // the next line.
            Rotation.GetRotationMatrix(FinalDirection, tempV, GlobalTempValues.AnimateThread.TempMatrix_1, GlobalTempValues.AnimateThread.TempMatrix_2);
            InitialDirection_Q.SetAs_RotationMatrix(GlobalTempValues.AnimateThread.TempMatrix_2);

            FinalDirection.Negate();
            Rotation.GetRotationMatrix(FinalDirection, tempV, GlobalTempValues.AnimateThread.TempMatrix_1, GlobalTempValues.AnimateThread.TempMatrix_2);
            FinalDirection_Q.SetAs_RotationMatrix(GlobalTempValues.AnimateThread.TempMatrix_2);
        }

        public override void OnStateExit()
        {
            // Snaps to the exact end direction, so leaving early, as through ForceTransition,
            // still ends facing the reversed way.
            Character.CharacterNode.SetFacingDirection_AniThread(FinalDirection);
            base.OnStateExit();
        }

        public override void ButtonDown(UserInputButtons Button)
        {
        }

        public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            TurnTimer += SecondsElapsed;
            // Clamping keeps the slerp fraction at exactly 1 on the last frame. With 0.2 s steps
            // the timer goes 0.2, 0.4, then 0.6 clamped to 0.5, giving fractions 0.4, 0.8 and 1.
            if (TurnTimer >= TurnTime)
            {
                TurnTimer = TurnTime;
                stateTransition = States[WalkState.StateIndex_Static];
                stateFinished = true;
            }

            tempQ.SetAs_SLerp(InitialDirection_Q, FinalDirection_Q, TurnTimer / TurnTime);
            tempQ.GetRotationMatrix(GlobalTempValues.AnimateThread.TempMatrix_1);
            Rotation.GetDirectionVector(GlobalTempValues.AnimateThread.TempMatrix_1, tempV);

            // Facing is applied before tempV is reused below for the zero velocity.
            Character.CharacterNode.SetFacingDirection_AniThread(tempV);

            // The vertical goal velocity is zeroed only on the ground; in the air it is left
            // unchanged.
            if (BugCharacter.isOnGround)
            {
                Character.SetGoalVelocityY(0, 1);
            }

            tempV.SetValue(0, 0, 0);
            // The horizontal goal velocity is zero for the whole turn, so the bug turns in place.
            Character.SetGoalVelocityXZ(tempV, 1);
        }
        protected override void SetInitialValues()
        {
            base.SetInitialValues();
            TurnAni = new AnimationInfo(new EntityNameStruct("run", "thornbug2"), 0,0,1);

            // Runs during the base constructor; Character is already set there, so BugCharacter
            // works.
            BugCharacter.CharacterNode.LoadAnimationIntoMemory(TurnAni.Animation);
        }

    }
}
