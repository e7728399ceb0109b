/*
 * Drives a character's short forward dash. On entry it sets a fixed horizontal velocity along the
 * facing direction, plays one random dash sound and switches gravity to the in-air value. Each
 * frame it then feeds that velocity to the character until a time limit or an early trigger
 * release returns it to idle, and exit restores on-ground gravity. Jump, super jump and energize
 * buttons can end the dash early. SetInitialValues creates the animations and sounds that
 * OnStateEnter and Dispose then use.
 */
using System;
using Base3DWrappers;
using GameObjectCollections.InteractiveObjects;
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using MadMan3DPhysics;
using Utilities;

namespace GameObjectCollections.CharacterController.BugBallStates
{
	public class DashState : BaseState
	{
		public static int StateIndex_Static = 4;
		public override int StateIndex
		{
			get
			{
				return StateIndex_Static;
			}
		}
		protected AnimationInfo DashAni;
		protected AnimationInfo DashBGAni;
		protected float MaxDashTime;
		protected float MinDashTime;
		protected float DashSpeed;
		protected float DashTimer;
		/// <summary>
		/// Set once at entry and reused every frame, so the dash keeps the direction the character
		/// faced when it started.
		/// </summary>
		private Vector3Class GoalVelocity = Vector3Class.Create();
		private SoundWrapper DashSound_Current;
		protected SoundWrapper[] DashSounds;
		public DashState(GameInstance GameInstance, GameCharacter Character) : base(GameInstance, Character, "Dash")
		{
		}
		public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
		{
			base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
			Character.CharacterNode.LoadForegroundAnimation(DashAni, AStickMinFilter, AStickMinFilter);
			Character.CharacterNode.LoadBackgroundAnimation(DashBGAni, 0, false);
			DashTimer = 0;
			// Every entry sets DashSpeed to 100 before scaling, so a facing direction of (0,0,1)
			// gives a goal velocity of (0,0,100).
			DashSpeed = 100f;
			Character.CharacterNode.GetFacingDirection(GoalVelocity);
			GoalVelocity.SetAs_Multiply(GoalVelocity, ref DashSpeed);
			// Picks one of the six dash sounds at random, index 0 to 5, and resets it before
			// playing.
			DashSound_Current = DashSounds[Random.Next(DashSounds.Length)];
			DashSound_Current.Reset();
			DashSound_Current.Play(false);
			BugCharacter.Fart();
			tempV.SetValue(0, InAirGravity, 0);
			Character.CharacterNode.PhysicsBody.SetGravityVector(tempV);
		}
		public override void OnStateExit()
		{
			base.OnStateExit();
			tempV.SetValue(0, OnGroundGravity, 0);
			Character.CharacterNode.PhysicsBody.SetGravityVector(tempV);
		}
		public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
		{
			base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
			// With MinDashTime 0.1 and MaxDashTime 0.2, releasing RT ends the dash only after 0.1
			// s, and the dash ends by itself after 0.2 s; at 60 frames per second that is about 6
			// and 12 frames.
			if (DashTimer < MaxDashTime)
			{
				DashTimer += SecondsElapsed;
				if (DashTimer > MinDashTime && !Character.ButtonIsDown(UserInputButtons.RT))
				{
					stateTransition = States[IdleState.StateIndex_Static];
					stateFinished = true;
					return;
				}
				// Only X and Z are copied, and Y is cleared, because this sets just the horizontal
				// goal.
				tempV.X = GoalVelocity.X;
				tempV.Z = GoalVelocity.Z;
				tempV.Y = 0;
				Character.SetGoalVelocityXZ(tempV);
			}
			else
			{
				stateTransition = States[IdleState.StateIndex_Static];
				stateFinished = true;
				return;
			}
		}
		public override void ButtonDown(UserInputButtons Button)
		{
			base.ButtonDown(Button);
			switch (Button)
			{
				case UserInputButtons.A:
					stateTransition = States[JumpState.StateIndex_Static];
					stateFinished = true;
					break;
				case UserInputButtons.B:
					stateTransition = States[SuperJumpState.StateIndex_Static];
					stateFinished = true;
					break;
				// X leads to energize only while CanEnergize holds; otherwise the press is ignored
				// and the dash continues.
				case UserInputButtons.X:
					if (BugCharacter.CanEnergize)
					{
						stateTransition = States[EnergizeState.StateIndex_Static];
						stateFinished = true;
					}
					break;
			}
		}
		protected override void SetInitialValues()
		{
			base.SetInitialValues();
			DashAni = new AnimationInfo(new EntityNameStruct("fart_forward", BugCharacter.AniName), 0, 0, 1.0f);
			BugCharacter.CharacterNode.LoadAnimationIntoMemory(DashAni.Animation);
			DashBGAni = new AnimationInfo(new EntityNameStruct("idle", BugCharacter.AniName), 0, 0, 1.0f);
			BugCharacter.CharacterNode.LoadAnimationIntoMemory(DashBGAni.Animation);
			DashSpeed = 20f;
			MaxDashTime = 0.2f;
			MinDashTime = 0.1f;
			DashSounds = new SoundWrapper[6];
			DashSounds[0] = new SoundWrapper(GameInstance, new EntityNameStruct("bug_dash_1", "Bugs"));
			DashSounds[1] = new SoundWrapper(GameInstance, new EntityNameStruct("bug_dash_2", "Bugs"));
			DashSounds[2] = new SoundWrapper(GameInstance, new EntityNameStruct("bug_dash_3", "Bugs"));
			DashSounds[3] = new SoundWrapper(GameInstance, new EntityNameStruct("bug_dash_4", "Bugs"));
			DashSounds[4] = new SoundWrapper(GameInstance, new EntityNameStruct("bug_dash_5", "Bugs"));
			DashSounds[5] = new SoundWrapper(GameInstance, new EntityNameStruct("bug_dash_6", "Bugs"));
		}
		public override void Dispose()
		{
			base.Dispose();
			// Frees each of the dash sounds created in SetInitialValues.
			for (int i = 0; i < DashSounds.Length; i++)
			{
				DashSounds[i].Dispose();
			}
		}
	}
}
