/*
 * Drives a downward spike: on entry the bug's mesh is flipped upside down, its body's max speed is
 * raised to 100, and the jump animation plus one of three spike-jump sounds start. Each frame it
 * sets a -150 vertical goal velocity with no horizontal motion and spins the mesh a further half
 * turn over FlipTime. Touching ground, or an immovable static surface facing upward, hands control
 * to FallingState. On exit the saved max speed is restored and Finale either attaches the
 * connected bubble on top of the bug for a ball spin state or restores the mesh and calls JumpPM.
 */
using Base3DWrappers;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
using MadMan3DPhysics;
using System;
using Utilities;
using Physics = MadMan3DPhysics;

namespace GameObjectCollections.CharacterController.BugBallStates {
	public class ReverseSpikeState:BaseState {
		/// <summary>
		/// Position of this state in the shared States array.
		/// </summary>
		public static int StateIndex_Static = 13;
		public override int StateIndex {get {return StateIndex_Static;}}
		AnimationTimeDelegateF IntroFinishedDel;
		protected bool IntroFinished;
		float FlipTimer;
		/// <summary>
		/// Animate sets this to 0.2 every frame before it is read.
		/// </summary>
		float FlipTime = 0.1f;
		public ReverseSpikeState (GameInstance GameInstance,GameCharacter Character):base(GameInstance,Character,"ReverseSpike") {}
		MatrixClass BubbleConnectionOffset = MatrixClass.Create();
		public override void OnStateEnter(Vector2Class AnalogStick_L,Vector2Class AnalogStick_R,float LTrigger,float RTrigger) {
			base.OnStateEnter(AnalogStick_L,AnalogStick_R,LTrigger,RTrigger);
			JumpIntroAni.SpeedTweak = 3f;
			Character.CharacterNode.LoadForegroundAnimation(JumpIntroAni,AStickMinFilter,0,IntroFinishedDel,IntroFinishedTime);
			Character.CharacterNode.LoadBackgroundAnimation(JumpIdleAni,0,false);
			IntroFinished=false;
			JumpSound_Current = JumpSounds[Random.Next(JumpSounds.Length)];
			JumpSound_Current.Reset();
			JumpSound_Current.Play(false);
			FlipTimer = 0;
			// A rotation of -PI about X, applied on top of the saved mesh transform, shows the bug
			// upside down from the first frame.
			GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_RotationX(-FloatMath.PI);
			((GameVisiblePhysicsEntity)Character.CharacterNode).MeshTransform.SetAs_Multiply(GlobalTempValues.AnimateThread.TempMatrix_1,BugCharacter.BkpMeshTransform);
			// Saved so OnStateExit can put the body's own limit back.
			MaxSpeedHolder = ((RigidBody)((GamePhysicsEntity)Character.CharacterNode).PhysicsBody).MaxSpeed;
			((RigidBody)((GamePhysicsEntity)Character.CharacterNode).PhysicsBody).MaxSpeed = 100;
		}
		float MaxSpeedHolder;
		protected void OnIntroFinished() {IntroFinished = true;}
		public override void OnStateExit() {
			base.OnStateExit();
			((RigidBody)((GamePhysicsEntity)Character.CharacterNode).PhysicsBody).MaxSpeed = MaxSpeedHolder;
			Finale();
		}
		public override void Animate(float SecondsElapsed,Vector2Class AnalogStick_L,Vector2Class AnalogStick_R,float LTrigger,float RTrigger) {
			base.Animate(SecondsElapsed,AnalogStick_L,AnalogStick_R,LTrigger,RTrigger);
			FlipTime = 0.2f;
			// Replaces the 50 set in SetInitialValues with a downward speed each frame.
			JumpSpeed = -150;
			Character.SetGoalVelocityY(JumpSpeed,1);
			tempV.SetValue(0,0,0);
			Character.SetGoalVelocityXZ(tempV,1);
			((RigidBody)((GamePhysicsEntity)Character.CharacterNode).PhysicsBody).GetVelocity(tempV);
			// Landing sets FallingState rather than a ground state; the flip below still runs this
			// frame.
			if (BugCharacter.isOnGround) {
				stateFinished=true;
				stateTransition = States[FallingState.StateIndex_Static];
			}
			// Clamping stops the spin at its end: at 0.1 s of 0.2 the angle is -PI*1.5, and once
			// clamped it is -2PI, a full turn that matches the saved mesh orientation.
			FlipTimer += SecondsElapsed;
			if (FlipTimer>FlipTime) {
				FlipTimer = FlipTime;
			}
			GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_RotationX(-FloatMath.PI * (1+FlipTimer / FlipTime));
			((GameVisiblePhysicsEntity)Character.CharacterNode).MeshTransform.SetAs_Multiply(GlobalTempValues.AnimateThread.TempMatrix_1,BugCharacter.BkpMeshTransform);
		}
		protected AnimationInfo JumpIntroAni;
		protected AnimationInfo JumpIdleAni;
		protected float JumpSpeed;
		protected float IntroFinishedTime;
		public override void ButtonDown(UserInputButtons Button) {
			base.ButtonDown(Button);
		}
		public override void OnCollisionBegin(Body HitBody,GameObject GameObject,ExtendableArray<ContactInfo> Info) {
			base.OnCollisionBegin(HitBody,GameObject,Info);
			// Only immovable (mass of 0 or less) static or level geometry counts, and only when
			// the first contact normal has Y above 0.5, which for a unit normal means within 60
			// degrees of straight up; Info must hold at least one contact.
			if ((GameObject.ItemType == GameItemTypes.Static || GameObject.ItemType == GameItemTypes.LevelGeometry) && ((RigidBody)((GamePhysicsEntity)GameObject.AsBody).PhysicsBody).Mass<=0 && Info[0].Normal.Y>0.5f) {
				stateTransition = States[FallingState.StateIndex_Static];
				stateFinished = true;
			}
		}
		void Finale() {
			// The object casts compare references against the two ball spin entries in States.
			if ((object)stateTransition == States[BallSpinState.StateIndex_Static] || (object)stateTransition == States[SuperBallSpinState.StateIndex_Static]) {
				((RigidBody)((GamePhysicsEntity)BugCharacter.ConnectedBubble).PhysicsBody).Freeze();
				((GamePhysicsEntity)BugCharacter.ConnectedBubble).PhysicsBody.AffectedByOtherBodies = false;
				((GamePhysicsEntity)BugCharacter.CharacterNode).PhysicsBody.AffectedByOtherBodies = false;
				// Lifts the bubble by its bounding radius less 0.6 above the bug's connection
				// point.
				BubbleConnectionOffset.SetAs_Translation(0,((RigidBody)((GamePhysicsEntity)BugCharacter.ConnectedBubble).PhysicsBody).BoundingRadius-0.6f,0);
				((GameObject)BugCharacter.ConnectedBubble).Connect(((GameObject)Character.CharacterNode).GlobalConnectionSphere,BubbleConnectionOffset);
				((RigidBody)((GamePhysicsEntity)Character.CharacterNode).PhysicsBody).Freeze();
				((GamePhysicsEntity)Character.CharacterNode).PhysicsBody.EmptyOverride=true;
				// The bug stays upside down while the bubble is attached.
				GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_RotationX(-FloatMath.PI);
				((GameVisiblePhysicsEntity)Character.CharacterNode).MeshTransform.SetAs_Multiply(GlobalTempValues.AnimateThread.TempMatrix_1,BugCharacter.BkpMeshTransform);
			} else {
				((GameVisiblePhysicsEntity)Character.CharacterNode).MeshTransform.SetValue(BugCharacter.BkpMeshTransform);
				BugCharacter.JumpPM();
			}
		}
		protected SoundWrapper[] JumpSounds;
		SoundWrapper JumpSound_Current;
		protected override void SetInitialValues() {
			base.SetInitialValues();
			// Intro animation used only for its completion callback, which sets IntroFinished.
			JumpIntroAni = new AnimationInfo(new EntityNameStruct("jump",BugCharacter.AniName),0f,0.4f,1f);
			JumpIdleAni = new AnimationInfo(new EntityNameStruct("idle",BugCharacter.AniName),0f,0f,1f);
			BugCharacter.CharacterNode.LoadAnimationIntoMemory(JumpIntroAni.Animation); BugCharacter.CharacterNode.LoadAnimationIntoMemory(JumpIdleAni.Animation);
			JumpSpeed = 50;
			IntroFinishedDel=new AnimationTimeDelegateF(OnIntroFinished);IntroFinishedTime=0.01f;
			// One of these is chosen at random on each entry; Dispose releases all three.
			JumpSounds = new SoundWrapper[]{	new SoundWrapper(GameInstance,new EntityNameStruct("bug_spikejump_1","Bugs")),
											new SoundWrapper(GameInstance,new EntityNameStruct("bug_spikejump_2","Bugs")),
											new SoundWrapper(GameInstance,new EntityNameStruct("bug_spikejump_3","Bugs"))};
		}
		public override void Dispose() {
			base.Dispose();
			for (int i=0;i<JumpSounds.Length;i++) {
				JumpSounds[i].Dispose();
			}
		}
	}
}
