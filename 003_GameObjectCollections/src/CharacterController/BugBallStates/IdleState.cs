/*
 * Standing-still state for the bug character. It plays a looping idle animation, keeps the
 * character moving with the ground it stands on, and hands control to turn, walk, jump, dash,
 * reverse dash, super jump or energize states on stick and button input. Each frame runs a falling
 * check and then tests the stick. The choice between turning and walking depends on whether the
 * requested direction points ahead of or behind the facing direction.
 */
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using Base3DWrappers;
using Utilities;
using GameObjects;
using MadMan3DPhysics;
using GameObjectCollections.InteractiveObjects;

namespace GameObjectCollections.CharacterController.BugBallStates
{
	public class IdleState : BaseState
	{
		AnimationInfo IdleAni;
		public static int StateIndex_Static = 1;
		public override int StateIndex
		{
			get
			{
				return StateIndex_Static;
			}
		}
		public IdleState(GameInstance GameInstance, GameCharacter Character) : base(GameInstance, Character, "Idle")
		{
		}
		public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
		{
			base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
			Character.CharacterNode.LoadBackgroundAnimation(IdleAni, 0.2f, true);
			// HoverLock is set again on every entry to idle.
			BugCharacter.HoverLock = true;
		}
		public override void OnStateExit()
		{
			base.OnStateExit();
		}
		public override void ButtonDown(UserInputButtons Button)
		{
			switch (Button)
			{
				case UserInputButtons.A:
					stateTransition = States[JumpState.StateIndex_Static];
					stateFinished = true;
					break;
				case UserInputButtons.RT:
					stateTransition = States[DashState.StateIndex_Static];
					stateFinished = true;
					break;
				case UserInputButtons.LT:
					stateTransition = States[ReverseDashState.StateIndex_Static];
					stateFinished = true;
					break;
				case UserInputButtons.X:
					if (BugCharacter.CanEnergize)
					{
						stateTransition = States[EnergizeState.StateIndex_Static];
						stateFinished = true;
					}
					break;
				case UserInputButtons.B:
					stateTransition = States[SuperJumpState.StateIndex_Static];
					stateFinished = true;
					break;
			}
		}
		public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
		{
			base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
			FallingCheck(SecondsElapsed);
			Rotation.GetGoalDirection(GameInstance.RenderController.Camera.DirectionVector, AnalogStick_L, Character.CharacterNode.PhysicsBody.XZConstraint, AStickMinFilter, tempV, true);
			float dot = 0;
			// Any stick input past the dead zone ends idle. For example, facing +Z with the stick
			// pointing -Z gives a dot of -1 and picks TurnState, while a sideways push gives 0 and
			// picks WalkState.
			if (!tempV.IsEmpty())
			{
				Vector3Class.Dot(tempV, Character.CharacterNode.FacingDirection, out dot);
				if (dot < 0)
				{
					stateTransition = States[TurnState.StateIndex_Static];
				}
				else
				{
					stateTransition = States[WalkState.StateIndex_Static];
				}
				stateFinished = true;
				return;
			}
			if (BugCharacter.isOnGround)
			{
				// Copying the ground's velocity, Y included, makes the character's goal match the
				// surface it stands on, so a moving surface carries it along.
				Character.SetGoalVelocityXZ(Character.GroundVelocity);
				Character.SetGoalVelocityY(Character.GroundVelocity.Y);
			}

			// Holding X is also checked here, so a press made while CanEnergize was false still
			// leads to energize once it becomes true.
			if (Character.ButtonIsDown(UserInputButtons.X))
			{
				if (BugCharacter.CanEnergize)
				{
					stateTransition = States[EnergizeState.StateIndex_Static];
					stateFinished = true;
				}
			}
		}
		protected override void SetInitialValues()
		{
			base.SetInitialValues();
			IdleAni = new AnimationInfo(new EntityNameStruct("idle", BugCharacter.AniName), 0, 0, 1.0f);
			BugCharacter.CharacterNode.LoadAnimationIntoMemory(IdleAni.Animation);
		}
	}
}
