/*
 * Shared base for the bug ball states: it holds the state table, the finished flag and pending
 * transition that the state machine reads, and the button-to-action constants. OnStateEnter clears
 * the flag, the transition and the off-ground timer, so subclasses must call it first.
 * FallingCheck and AnalogueStickVelocityUpdate both write the shared scratch vector tempV, so its
 * contents are not kept between helper calls.
 */
using Base3DWrappers;
using GameObjectCollections.CharacterController.StateMachine;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using MadMan3DPhysics;
using System;
using Utilities;

namespace GameObjectCollections.CharacterController.BugBallStates {
	public abstract class BaseState : CharacterState {
		/// <summary>
		/// Indexed by each state's StateIndex_Static, for example
		/// States[FallingState.StateIndex_Static].
		/// </summary>
		public BaseState[] States;
		public BaseState (GameInstance GameInstance,GameCharacter Character,string Name):base(GameInstance,Character,Name) {}
		public Bug BugCharacter {get {return (Bug)Character;}}
		protected Vector3Class tempV = Vector3Class.Create();
		protected Vector2Class CurrentAnalogStick = new Vector2Class();
		public override void OnStateEnter(Vector2Class AnalogStick_L,Vector2Class AnalogStick_R,float LTrigger,float RTrigger) {
			base.OnStateEnter(AnalogStick_L,AnalogStick_R,LTrigger,RTrigger);
			// Copies the stick value rather than keeping the caller's reference.
			CurrentAnalogStick.SetValue(AnalogStick_L);
			stateFinished=false; stateTransition=null;
			OffGroundTimer=0;}
		
		public const float InAirGravity = -120;
		public const float OnGroundGravity = -10;
		public abstract int StateIndex { get; }
		protected const bool UseAnalogueInitialization = false;
		public const UserInputButtons JumpButton = UserInputButtons.A;
		public const UserInputButtons DashButton = UserInputButtons.RT;
		public const UserInputButtons EnergizeButton = UserInputButtons.X;
		public const UserInputButtons ReverseDashButton = UserInputButtons.LT;
		public const UserInputButtons SuperJumpButton = UserInputButtons.B;
		public const UserInputButtons HoverButton = UserInputButtons.A;
		protected static float MaxFallSpeed { get { return -5; } }
		
		protected static Random Random = new Random();
		protected const float AStickMinFilter = 0.05f;
		
		protected float OffGroundTimer;
		/// <summary>
		/// Falling slowly only counts once the bug has been off the ground for 0.3 s: with a Y
		/// velocity of -3, which is at or above -5, the timer grows and the state ends after 0.3 s;
		/// at -6 the timer branch is skipped and the bug falls at once.
		/// </summary>
		protected void FallingCheck(float SecondsElapsed) {
			if (BugCharacter.isOnGround) {
				OffGroundTimer=0;
			} else {
				((GameObject)BugCharacter.CharacterNode).GetVelocity(tempV);
				if (tempV.Y>=MaxFallSpeed) {
					OffGroundTimer+=SecondsElapsed;
					if (OffGroundTimer<0.3f) {return;}
				}
				stateFinished=true;
				stateTransition=States[FallingState.StateIndex_Static];
			}
		}
		protected bool stateFinished;
		protected BaseState stateTransition;
		public override CharacterState StateTransition {get {return stateTransition;}}
		public override bool StateFinished {get {return stateFinished;}}
		/// <summary>
		/// Turns the stick into a camera-relative XZ direction, scales it by AnalogueResponseSpeed
		/// and adds it to GoalVelocity; for example GoalVelocity (2,0,0), speed 10 and direction
		/// (0,0,1) give (2,0,10), with Y forced to 0. Below AStickMinFilter the direction is empty
		/// and GoalVelocity is used unchanged.
		/// </summary>
		protected void AnalogueStickVelocityUpdate(Vector2Class AnalogStick,float AnalogueResponseSpeed,Vector3Class GoalVelocity) {
			Rotation.GetGoalDirection(GameInstance.RenderController.Camera.DirectionVector,AnalogStick,((RigidBody)((GamePhysicsEntity)Character.CharacterNode).PhysicsBody).XZConstraint,AStickMinFilter,tempV,true);
			if (!tempV.IsEmpty()) {
				tempV.X = GoalVelocity.X + AnalogueResponseSpeed * tempV.X;
				tempV.Z = GoalVelocity.Z + AnalogueResponseSpeed * tempV.Z;
				tempV.Y=0; Character.SetGoalVelocityXZ(tempV,1);
			} else {Character.SetGoalVelocityXZ(GoalVelocity,1);}
		}
		/// <summary>
		/// Sets both fields together, as every transition in these states does, so the machine sees
		/// a finished state with a target.
		/// </summary>
		public void ForceTransition(int NewState) {stateTransition = States[NewState]; stateFinished=true;}
	}
}
