/*
 * Runs a variable-height jump for the Fr33 character: entry swaps the body's gravity for a Y of
 * -80, keeping the old Y to restore on exit, starts the intro and airborne animations, and stores
 * a horizontal goal velocity equal to the current horizontal speed along the facing. Nothing else
 * happens until the intro callback sets IntroFinished. Then an upward force is added while the
 * jump is young or A is held, and after MaxJumpTime the state tries wall, ceiling and ledge grabs,
 * steers from the left stick, and ends in IdleState on landing or FallingState when moving down.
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

namespace GameObjectCollections.CharacterController.Fr33 {
	public class JumpState : Fr33BaseState {
		protected float JumpTimer;
		Vector3Class GoalVelocity=Vector3Class.Create();
		AnimationTimeDelegateF IntroFinishedDel;
		/// <summary>
		/// Only the Y component is kept, so exit restores gravity with X and Z of 0.
		/// </summary>
		float GravityMagnitude;
		protected bool IntroFinished;

		public new static Fr33BaseState Instance;
		protected AnimationInfo JumpIntroAni;
		protected AnimationInfo JumpAni;
		protected float MaxJumpTime;
		protected float MinJumpTime;
		protected float JumpSpeed;
		protected float AnalogueResponseSpeed;
		protected float IntroFinishedTime;

		public JumpState(GameInstance GameInstance,GameCharacter Character):base(GameInstance,Character,"Jump") {}
		protected override void SetInstance(Fr33BaseState Value) {Instance= Value;}
		public override void OnStateEnter(Vector2Class AnalogStick_L,Vector2Class AnalogStick_R,float LTrigger,float RTrigger) {
			base.OnStateEnter(AnalogStick_L,AnalogStick_R,LTrigger,RTrigger);
			((RigidBody)((GamePhysicsEntity)Character.CharacterNode).PhysicsBody).GetGravityVector(tempV);
			GravityMagnitude=tempV.Y;
			tempV.Y=-80;
			((RigidBody)((GamePhysicsEntity)Character.CharacterNode).PhysicsBody).SetGravityVector(tempV);
			Character.CharacterNode.LoadForegroundAnimation(JumpIntroAni,AStickMinFilter,0f,IntroFinishedDel,IntroFinishedTime);
			Character.CharacterNode.LoadBackgroundAnimation(JumpAni,0,false);
			JumpTimer = 0;
			((GameObject)Character.CharacterNode).GetVelocity(GoalVelocity);
			GoalVelocity.Y=0;
			float GoalMagnitude;
			// Speed is measured after dropping Y and then laid along the facing: velocity (3,5,4)
			// has horizontal length 5, so a facing of (0,0,1) yields a goal of (0,0,5).
			Vector3Class.Length(GoalVelocity,out GoalMagnitude);
			((GameBody)Character.CharacterNode).GetFacingDirection(GoalVelocity);
			GoalVelocity.SetAs_Multiply(GoalVelocity,ref GoalMagnitude);
			IntroFinished=false;
		}
		protected void OnIntroFinished() {IntroFinished=true;}
		public override void OnStateExit() {
			base.OnStateExit();
			tempV.SetValue(0,GravityMagnitude,0);
			((RigidBody)((GamePhysicsEntity)Character.CharacterNode).PhysicsBody).SetGravityVector(tempV);
		}
		void OnLand() {
			((GameObject)Character.CharacterNode).GetVelocity(GoalVelocity);
			GoalVelocity.Y=0;
			float GoalMagnitude;
			Vector3Class.LengthSq(GoalVelocity,out GoalMagnitude);
			stateTransition = IdleState.Instance;
			stateFinished = true;
		}
		public override void Animate(float SecondsElapsed,Vector2Class AnalogStick_L,Vector2Class AnalogStick_R,float LTrigger,float RTrigger) {
			base.Animate(SecondsElapsed,AnalogStick_L,AnalogStick_R,LTrigger,RTrigger);
			// During the intro no force, grab or landing check runs.
			if (!IntroFinished) {return;}
			if (JumpTimer<MaxJumpTime) {
				JumpTimer += SecondsElapsed;
				// A tap still gets at least MinJumpTime (0.1 s) of thrust, and holding A extends
				// it up to MaxJumpTime (0.3 s); the timer advances before the test.
				if(JumpTimer < MinJumpTime || Character.ButtonIsDown(UserInputButtons.A))	{
					((RigidBody)((GamePhysicsEntity)Character.CharacterNode).PhysicsBody).GetGravityVector(tempV);
					// Force counters the body's current gravity: with gravity Y -80, JumpSpeed 35
					// and mass 1 it is 1.5*1*(35+80) = 172.5 upward.
					float Dif = 1.5f*((RigidBody)((GamePhysicsEntity)Character.CharacterNode).PhysicsBody).Mass*(JumpSpeed-tempV.Y);
					tempV.X=0; tempV.Z=0;
					tempV.Y=Dif;
					((RigidBody)((GamePhysicsEntity)Character.CharacterNode).PhysicsBody).AddForce(tempV);
				}
			} else {
				// Grabs are tried in this order, and the first that succeeds skips steering and
				// landing checks for the frame.
				if (WallGrabCheck()) {return;}
				if (CeilingGrabCheck()) {return;}
				if (LedgeCheck()) {return;}
				AnalogueStickVelocityUpdate(AnalogStick_L,AnalogueResponseSpeed,GoalVelocity);
				((GameObject)Character.CharacterNode).GetVelocity(tempV);
				// At exactly 0 vertical speed in the air the jump state continues, so the apex
				// does not count as falling.
				if (tempV.Y<=0) {
					if (Fr33Character.IsOnGround(true)) {
						OnLand();
					} else {
						if (tempV.Y<0) {
							stateTransition = FallingState.Instance;
							stateFinished = true;
						}
					}
				}
			}
		}
		public override void ButtonDown(UserInputButtons Button) {
			base.ButtonDown(Button);
			switch (Button) {
				// Y starts a dive at any point, even during the intro.
				case UserInputButtons.Y:
					stateTransition = DiveState.Instance;
					stateFinished = true;
					break;
			}
		}
		protected override void SetInitialValues() {
			base.SetInitialValues();
			JumpIntroAni = new AnimationInfo(new EntityNameStruct("jump__start", "fr33_test\\Used"),0f,0f,1f);
			JumpAni = new AnimationInfo(new EntityNameStruct("jump__idle", "fr33_test\\Used"), 0, 0f, 1f);
			// 35 is a target in the force formula above, not a launch velocity.
			JumpSpeed = 35; AnalogueResponseSpeed = 10f; MaxJumpTime=0.3f; MinJumpTime=0.1f;
			IntroFinishedDel=new AnimationTimeDelegateF(OnIntroFinished);IntroFinishedTime=0.01f;
		}
	}
}
