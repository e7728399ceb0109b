/*
 * Runs the Fr33 character's wall jump in two phases. On entry the body is frozen, gravity is
 * replaced by a stronger downward value, and a horizontal goal velocity is built from the facing
 * direction plus the current horizontal velocity. When the intro animation reaches
 * IntroFinishedTime, OnIntroFinished unfreezes the body and sets the upward goal speed. After
 * that, each frame checks for wall or ceiling grabs, steers with the stick and adds extra lift
 * while A is held during a short window, then leaves it to the falling check. Y starts a dive, and
 * exit restores the saved gravity.
 */
using Base3DWrappers;
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;

namespace GameObjectCollections.CharacterController.Fr33
{
	public class WallJumpState : Fr33BaseState
	{
		public static Fr33BaseState Instance;

		protected AnimationInfo WallJumpAni;
		protected AnimationInfo WallJumpLoopAni;
		private AnimationTimeDelegateF IntroFinishedDel;
		private bool IntroFinished;
		protected float AnalogueResponseSpeed;
		protected float HorizantalSpeed;
		protected float VerticalSpeed;
		protected float InitialVerticalSpeed;
		protected float JumpTime;
		protected float JumpTimer;
		private Vector3Class GoalVelocity = Vector3Class.Create();
		private float GravityMagnitude;
		private float IntroFinishedTime;

		public WallJumpState(GameInstance GameInstance, GameCharacter Character) : base(GameInstance, Character, "WallJump")
		{
		}
		protected override void SetInstance(Fr33BaseState Value)
		{
			Instance = Value;
		}
		public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
		{
			base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
			Character.CharacterNode.LoadForegroundAnimation(WallJumpAni, 0.2f, 0f, IntroFinishedDel, IntroFinishedTime);
			Character.CharacterNode.LoadBackgroundAnimation(WallJumpLoopAni, 0f, false);
			IntroFinished = false;

			// The goal is facing times 10 plus the current horizontal velocity; facing (1,0,0)
			// while moving at (0,0,4) gives (10,0,4).
			float temp = HorizantalSpeed;
			Character.CharacterNode.GetFacingDirection(GoalVelocity);
			GoalVelocity.SetAs_Multiply(GoalVelocity, ref temp);

			Character.CharacterNode.PhysicsBody.GetVelocity(tempV);
			tempV.Y = 0;
			GoalVelocity.SetAs_Add(GoalVelocity, tempV);

			JumpTimer = JumpTime;

			Character.CharacterNode.PhysicsBody.Freeze();
			Character.CharacterNode.PhysicsBody.GetGravityVector(tempV);
			GravityMagnitude = tempV.Y;
			// Only Y is replaced; X and Z keep the values read from the body.
			tempV.Y = -80;
			Character.CharacterNode.PhysicsBody.SetGravityVector(tempV);
		}

		public override void OnStateExit()
		{
			base.OnStateExit();
			tempV.SetValue(0, GravityMagnitude, 0);
			Character.CharacterNode.PhysicsBody.SetGravityVector(tempV);
		}
		private void OnIntroFinished()
		{
			Character.CharacterNode.PhysicsBody.UnFreeze();
			Character.SetGoalVelocityY(InitialVerticalSpeed);
			IntroFinished = true;
		}
		private void OnLand()
		{
			Character.CharacterNode.GetVelocity(GoalVelocity);
			GoalVelocity.Y = 0;

			float temp = 0;
			Vector3Class.LengthSq(GoalVelocity, out temp);
			stateTransition = IdleState.Instance;
			stateFinished = true;
		}
		public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
		{
			base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
			// Nothing below runs until OnIntroFinished sets IntroFinished, so there is no steering
			// or grab check during the intro.
			if (!IntroFinished)
			{
				return;
			}
			if(WallGrabCheck())
			{
				return;
			}
			if(CeilingGrabCheck())
			{
				return;
			}
			AnalogueStickVelocityUpdate(AnalogStick_L, AnalogueResponseSpeed, GoalVelocity);

			if (JumpTimer > 0)
			{
				JumpTimer -= SecondsElapsed;
				if (Character.ButtonIsDown(UserInputButtons.A))
				{
					Character.CharacterNode.PhysicsBody.GetGravityVector(tempV);
					// The force grows with the gap between VerticalSpeed and gravity: with gravity
					// Y of -80 and mass 2 it is 1.5 × 2 × (35 + 80) = 345 upward, added each frame
					// A is held during JumpTime (0.3 s).
					float temp = 1.5f * Character.CharacterNode.PhysicsBody.Mass * (VerticalSpeed - tempV.Y);
					tempV.X = tempV.Z = 0;
					tempV.Y = temp;
					Character.CharacterNode.PhysicsBody.AddForce(tempV);
				}
				// FallingCheck is skipped until JumpTimer runs out.
				return;
			}
			FallingCheck();
		}
		public override void ButtonDown(UserInputButtons Button)
		{
			base.ButtonDown(Button);
			switch (Button)
			{
				case UserInputButtons.Y:
					stateTransition = DiveState.Instance;
					stateFinished = true;
					break;
			}
		}
		protected override void SetInitialValues()
		{
			base.SetInitialValues();
			WallJumpAni = new AnimationInfo(new EntityNameStruct("wall_jump_centered", "fr33_test\\Used"), 2.2f, 5.0f, 1.0f);
			WallJumpLoopAni = new AnimationInfo(new EntityNameStruct("wall_jump_centered", "fr33_test\\Used"), 2.2f, 5.0f, 1.0f);
			AnalogueResponseSpeed = 10.0f;
			HorizantalSpeed = 10f;
			InitialVerticalSpeed = 50f;
			VerticalSpeed = 35;
			JumpTime = 0.3f;
			IntroFinishedDel = new AnimationTimeDelegateF(OnIntroFinished);
			// Passed with IntroFinishedDel to LoadForegroundAnimation on entry, which ties
			// OnIntroFinished to that point in the intro.
			IntroFinishedTime = 1.2f;
		}
	}
}
