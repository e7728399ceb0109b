/*
 * Lets the Fr33 character hang from a ceiling. On entry it flips the vertical gravity so the body
 * is pulled upward, and on exit it restores the saved value. Each frame, stick input hands off to
 * ceiling walking. Leaving the ceiling-hang volume, or losing ceiling contact for longer than a
 * short grace time, drops the character to falling. While in contact the character moves with the
 * ceiling's velocity, and pressing A lets go.
 */
using Base3DWrappers;
using GameObjectCollections.InteractiveObjects;
using GameObjects;
using MadMan3DPhysics;

namespace GameObjectCollections.CharacterController.Fr33
{
	public class CeilingGrabState: Fr33BaseState
	{
		/// <summary>
		/// Filled through SetInstance; other states switch to this one through this static field.
		/// </summary>
		public static Fr33BaseState Instance;
		protected GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo CeilingGrabAni;
		float GravityMagnitude;
		float OffCeilingTimer;
		float MaxOffCeilingTime;
		public CeilingGrabState(GameInstance GameInstance, GameCharacter Character) : base(GameInstance, Character, "CeilingGrab")
		{

		}
		protected override void SetInstance(Fr33BaseState Value)
		{
			Instance = Value;
		}
		public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
		{
			base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
			Character.CharacterNode.LoadBackgroundAnimation(CeilingGrabAni, 0.2f, true);
			
			Character.CharacterNode.PhysicsBody.GetGravityVector(tempV);
			// For example, a gravity Y of -30 is saved and replaced with (0, 30, 0); OnStateExit
			// puts back (0, -30, 0), with X and Z cleared both times.
			GravityMagnitude = tempV.Y;
			tempV.SetValue(0, -GravityMagnitude, 0);
			Character.CharacterNode.PhysicsBody.SetGravityVector(tempV);
			OffCeilingTimer = MaxOffCeilingTime;
		}
		public override void OnStateExit()
		{
			base.OnStateExit();
			tempV.SetValue(0, GravityMagnitude, 0);
			Character.CharacterNode.PhysicsBody.SetGravityVector(tempV);
		}
		public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
		{
			base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
			Utilities.Rotation.GetGoalDirection(GameInstance.RenderController.Camera.DirectionVector, AnalogStick_L, Character.CharacterNode.PhysicsBody.XZConstraint, AStickMinFilter, tempV, false);
			// Stick input is tested before the volume and contact checks, so moving takes priority
			// over dropping off.
			if (!tempV.IsEmpty())
			{
				stateTransition = CeilingWalkState.Instance;
				stateFinished = true;
				return;
			}
			if (!Fr33Character.IsInIV(InteractiveVolume.InteractiveVolumeTypes.CeilingHang))
			{
				stateTransition = FallingState.Instance;
				stateFinished = true;
				return;
			}
			// OffCeilingTimer is a grace period. With MaxOffCeilingTime 0.2, contact must be lost
			// for more than 0.2 s in a row before falling, and any frame touching the ceiling
			// refills it.
			if (!Fr33Character.IsAgainstCeiling)
			{
				OffCeilingTimer -= SecondsElapsed;
				if (OffCeilingTimer < 0)
				{
					stateTransition = FallingState.Instance;
					stateFinished = true;
					return;
				}
			}
			else
			{
				OffCeilingTimer = MaxOffCeilingTime;
			}
			if (Fr33Character.IsAgainstCeiling)
			{
				Character.SetGoalVelocityXZ(Fr33Character.CeilingVelocity);
				Character.SetGoalVelocityY(Fr33Character.CeilingVelocity.Y);
			}
		}
		public override void ButtonDown(UserInputButtons Button)
		{
			base.ButtonDown(Button);
			switch(Button)
			{
				case UserInputButtons.A:
					stateTransition = FallingState.Instance;
					stateFinished = true;
					break;
			}
		}
		protected override void SetInitialValues()
		{
			base.SetInitialValues();
			CeilingGrabAni = new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo(new EntityNameStruct("jump_up_4idle", "fr33_test\\Used"), 0, 0, 1.0f);
			MaxOffCeilingTime = 0.2f;
		}
	}
}
