/*
 * Turns the bug to face the opposite way on the spot: on entry it builds quaternions for the
 * current facing and its reverse, then each frame slerps between them over TurnTime while holding
 * the goal velocity at zero. When the time runs out the state moves to WalkState, and on exit the
 * facing is set exactly to the reversed direction. Jump, dash, reverse dash, energize and super
 * jump presses interrupt the turn, and FallingCheck can send it to FallingState.
 */
using Base3DWrappers;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
using MadMan3DPhysics;
using Utilities;

namespace GameObjectCollections.CharacterController.BugBallStates {
	public class TurnState:BaseState {
		public static int StateIndex_Static = 5;
		public override int StateIndex {get {return StateIndex_Static;}}
		float TurnTimer;
		Vector3Class FinalDirection = Vector3Class.Create();
		/// <summary>
		/// Static scratch shared by every TurnState; it is rebuilt fully in each Animate.
		/// </summary>
		static QuaternionClass tempQ = new QuaternionClass();
		QuaternionClass InitialDirection_Q = new QuaternionClass();
		QuaternionClass FinalDirection_Q = new QuaternionClass();
		public TurnState (GameInstance GameInstance,GameCharacter Character):base(GameInstance,Character,"Turn") {}
		public override void OnStateEnter(Vector2Class AnalogStick_L,Vector2Class AnalogStick_R,float LTrigger,float RTrigger) {
			base.OnStateEnter(AnalogStick_L,AnalogStick_R,LTrigger,RTrigger);
			Character.CharacterNode.LoadBackgroundAnimation(TurnAni,0.1f,true);
			TurnTimer=0;
			((GameBody)Character.CharacterNode).GetFacingDirection(FinalDirection);
			Rotation.GetRotationMatrix(FinalDirection,tempV,GlobalTempValues.AnimateThread.TempMatrix_1,GlobalTempValues.AnimateThread.TempMatrix_2);
			InitialDirection_Q.SetAs_RotationMatrix(GlobalTempValues.AnimateThread.TempMatrix_2);
			// FinalDirection is kept negated so OnStateExit can set the end facing.
			FinalDirection.Negate();
			Rotation.GetRotationMatrix(FinalDirection,tempV,GlobalTempValues.AnimateThread.TempMatrix_1,GlobalTempValues.AnimateThread.TempMatrix_2);
			FinalDirection_Q.SetAs_RotationMatrix(GlobalTempValues.AnimateThread.TempMatrix_2);
			BugCharacter.HoverLock=true;
		}
		public override void OnStateExit() {
			((GameBody)Character.CharacterNode).SetFacingDirection_AniThread(FinalDirection);
			base.OnStateExit();
		}
		float TurnTime;
		AnimationInfo TurnAni;
		public override void ButtonDown(UserInputButtons Button) {
			switch (Button) {
				case JumpButton: stateTransition = States[JumpState.StateIndex_Static]; stateFinished=true; break;
				case DashButton: stateTransition = States[DashState.StateIndex_Static]; stateFinished=true; break;
				case ReverseDashButton: stateTransition = States[ReverseDashState.StateIndex_Static]; stateFinished=true; break;
				// Without CanEnergize the press is ignored and the turn continues.
				case EnergizeButton: if (BugCharacter.CanEnergize) {stateTransition = States[EnergizeState.StateIndex_Static]; stateFinished=true;}; break;
				case SuperJumpButton: stateTransition = States[SuperJumpState.StateIndex_Static]; stateFinished=true; break;
			}
		}
		public override void Animate(float SecondsElapsed,Vector2Class AnalogStick_L,Vector2Class AnalogStick_R,float LTrigger,float RTrigger) {
			base.Animate(SecondsElapsed,AnalogStick_L,AnalogStick_R,LTrigger,RTrigger);
			// FallingCheck runs first, so if the turn also ends this frame the WalkState
			// assignment below replaces FallingState.
			FallingCheck(SecondsElapsed);
			TurnTimer+=SecondsElapsed;
			if (TurnTimer>=TurnTime) {
				TurnTimer=TurnTime;
				stateTransition = States[WalkState.StateIndex_Static]; stateFinished=true;
			}
			// The blend fraction rises from 0 to 1 over TurnTime; with TurnTime 0.1, after 0.05 s
			// it is 0.5, halfway through the half turn.
			tempQ.SetAs_SLerp(InitialDirection_Q,FinalDirection_Q,TurnTimer/TurnTime);
			tempQ.GetRotationMatrix(GlobalTempValues.AnimateThread.TempMatrix_1);
			Rotation.GetDirectionVector(GlobalTempValues.AnimateThread.TempMatrix_1,tempV);
			((GameBody)Character.CharacterNode).SetFacingDirection_AniThread(tempV);
			// tempV is reused here, after the facing has been set from it.
			tempV.SetValue(0,0,0);
			Character.SetGoalVelocityXZ(tempV,1);
			Character.SetGoalVelocityY(0,1);
		}
		protected override void SetInitialValues() {
			base.SetInitialValues();
			TurnAni = new AnimationInfo(new EntityNameStruct("run",BugCharacter.AniName),0f,0f,1f);
			BugCharacter.CharacterNode.LoadAnimationIntoMemory(TurnAni.Animation);
			TurnTime = 0.1f;
		}
	}
}
