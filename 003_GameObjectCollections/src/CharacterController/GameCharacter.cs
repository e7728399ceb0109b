/*
 * Drives a physics-backed animated character whose node is the first entry in CollectionNodes.
 * Each frame PreEvents clears the input, ground and ground-velocity state. The collision callbacks
 * then fill the ground state back in through GroundCheck. Animate filters the summed analogue
 * input and passes it to the optional CharacterStateMachine, which also gets collisions and button
 * presses. Held buttons are tracked in DownButtons, so a second press of a held button is ignored
 * until it is released. Named animations, flags, floats, sounds, camera shakes and vibrations live
 * in string-keyed dictionaries that the BinaryReader constructor and Write handle in the same
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Base3DWrappers;
using GameObjectCollections.Attacks;
using GameObjectCollections.CharacterController.StateMachine;
using GameObjectCollections.DeathVolume;
using GameObjectCollections.MovingPlatform;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using MadMan3DPhysics;
using Utilities;
namespace GameObjectCollections.CharacterController
{
	public class GameCharacter : BaseCollection
	{
		/// <summary>
		/// Direction treated as up for ground tests; a contact normal must point mostly along it to
		/// count as ground.
		/// </summary>
		public Vector3Class UpVector = Vector3Class.Create(0.0f, 1f, 0.0f);
		/// <summary>
		/// Velocity of the body being stood on, copied in GroundCheck and zeroed again in PreEvents
		/// each frame.
		/// </summary>
		internal Vector3Class GroundVelocity = Vector3Class.Create();
		/// <summary>
		/// Set when standing on a body with positive mass whose top-level parent is a moving
		/// platform; cleared on massless ground.
		/// </summary>
		protected GameMovingPlatform OnMovingPlatform;
		/// <summary>
		/// Character position recorded while standing on massless ground.
		/// </summary>
		protected Vector3Class LastGroundedPosition = Vector3Class.Create();
		public SoundSurfaces GroundSoundSurface;
		/// <summary>
		/// Stick input summed by AnalogueStick; zeroed each frame in PreEvents unless RemoteControl
		/// is set.
		/// </summary>
		protected Vector2Class UserDirection_L = new Vector2Class(0.0f, 0.0f);
		protected Vector2Class UserDirection_R = new Vector2Class(0.0f, 0.0f);
		/// <summary>
		/// Integer codes of the buttons currently held, in press order; DownButtonIndex searches it
		/// linearly.
		/// </summary>
		public ExtendableArray<int> DownButtons = new ExtendableArray<int>(15);
		protected bool ButtonsActive = true;
		protected bool AnalogueActive = true;
		/// <summary>
		/// Attack body that last hit; until LastAttackTimer runs out the same attack cannot hit
		/// again.
		/// </summary>
		private GameObject LastAttack;
		private const float AttackRefreshTime = 0.5f;
		private float LastAttackTimer;
		private static float offgroundtime = 0.5f;
		private float offgroundtimer;
		/// <summary>
		/// isOnGround from the previous frame, saved by PreEvents before isOnGround is cleared.
		/// </summary>
		internal bool wasOnGround;
		internal bool isOnGround;
		internal float GroundFriction;
		public Dictionary<string, GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo> CharacterAnimations = new System.Collections.Generic.Dictionary<string, GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo> ();
		public Dictionary<string, float> CharacterFloats = new System.Collections.Generic.Dictionary<string, float> ();
		public Dictionary<string, bool> CharacterBools = new System.Collections.Generic.Dictionary<string, bool> ();
		public Dictionary<string, SoundWrapper> CharacterSounds = new System.Collections.Generic.Dictionary<string, GameObjects.SoundWrapper> ();
		public Dictionary<string, VibroClass> CharacterVibration = new System.Collections.Generic.Dictionary<string, GameObjects.VibroClass> ();
		public Dictionary<string, CameraShakeClass> CharacterCameraShake = new System.Collections.Generic.Dictionary<string, GameObjects.CameraShakeClass> ();
		protected float UserLTrigger;
		protected float UserRTrigger;
		/// <summary>
		/// When true, FilterUserDirection leaves both axes untouched once either axis is outside
		/// the dead zone.
		/// </summary>
		protected bool SmoothAnalgue;
		/// <summary>
		/// While set, Animate skips the attack timer and state machine, and button presses and
		/// releases are recorded but not forwarded.
		/// </summary>
		internal bool Locked;
		protected CharacterStateMachine StateMachine;
		/// <summary>
		/// When set, PreEvents keeps the stick directions instead of zeroing them.
		/// </summary>
		public bool RemoteControl;

		/// <summary>
		/// Clears the per-frame ground and input results that the collision callbacks and
		/// AnalogueStick fill in again. isOnGround is copied to wasOnGround first, so the previous
		/// frame's value stays readable.
		/// </summary>
		public override void PreEvents()
		{
			base.PreEvents();
			GroundSoundSurface = SoundSurfaces.None;
			if (!RemoteControl) {
				UserDirection_L.SetValue (0.0f, 0.0f);
				UserDirection_R.SetValue (0.0f, 0.0f);
			}
			wasOnGround = isOnGround;
			isOnGround = false;
			GroundVelocity.SetValue (0.0f, 0.0f, 0.0f);
			GroundFriction = 0.0f;
		}

		protected Body ControllerPhysics {
			get {
				return CharacterNode.PhysicsBody;
			}
		}

		/// <summary>
		/// True when DamageSphereSearch finds a damage-sphere entry for the given body.
		/// </summary>
		protected bool IsDamageSphere (Body PhysicsBody)
		{
			return !(CharacterNode.DamageSphereSearch (PhysicsBody) == null);
		}

		/// <summary>
		/// Only the first passing contact in a frame sets ground data; isOnGround then stops later
		/// calls until PreEvents clears it.
		/// </summary>
		protected void GroundCheck (GameObject GameObject, ContactInfo CI)
		{
			if (isOnGround) {
				return;
			}
			if (SubGroundCheck (GameObject, CI)) {

				// The sound surface comes only from rigid bodies that have one set; otherwise it
				// stays None from PreEvents.
				if (GameObject.ItemType == GameItemTypes.Body && (GameObject as GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody.GameRigidBody).SoundSurface != SoundSurfaces.None) {
					GroundSoundSurface = (GameObject as GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody.GameRigidBody).SoundSurface;
				}
					

				GroundFriction = GameObject.AsPhysicsEntity.PhysicsBody.Friction;
				isOnGround = true;
				GameObject.AsPhysicsEntity.PhysicsBody.GetVelocity(GroundVelocity);
				offgroundtimer = offgroundtime;
				// Mass <= 0 is treated as static ground, so the position is stored and the
				// platform is cleared. A body with positive mass keeps the previous
				// OnMovingPlatform unless its top-level parent is a moving platform.
				if (GameObject.AsPhysicsEntity.PhysicsBody.Mass <= 0f) {
					LastGroundedPosition.SetValue (CharacterNode.Position);
					OnMovingPlatform = null;
				} else {
					if ((GameObject.TopLevelParent is BaseCollection) && ((BaseCollection)GameObject.TopLevelParent).CollectionType == CollectionTypes.MovingPlatform) {
						OnMovingPlatform = (GameObject.TopLevelParent as GameMovingPlatform);
					}
				}
			}
		}

		/// <summary>
		/// A contact counts as ground when three tests pass. The other object must be a GameBody
		/// that affects other bodies. The normal's dot product with UpVector must be above 0.5,
		/// which is within 60 degrees. The contact must also lie less than half the largest AABB
		/// extent below the character position. Example: an AABB of 1 x 2 x 1 gives g = 1, so a
		/// contact 0.8 below passes and one 1.2 below fails.
		/// </summary>
		protected bool SubGroundCheck (GameObject GameObject, ContactInfo CI)
		{
			if ((GameObject is GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.GameBody) && (GameObject.AsPhysicsEntity.PhysicsBody.AffectOtherBodies)) {
				Vector3Class.Dot (UpVector, CI.Normal, out temp);
				if (temp > 0.50f) {
					tempV.SetAs_Subtract (CharacterNode.PhysicsBody.AABB_max, CharacterNode.PhysicsBody.AABB_min);
					float g = 0.50f * Math.Max (tempV.X, Math.Max (tempV.Y, tempV.Z));
					tempV.SetAs_Subtract (CI.Pos, CharacterNode.Position);
					Vector3Class.Dot (tempV, UpVector, out temp);
					if ((-temp < g)) {
						// h is the position Y plus half the AABB height; a contact below h passes,
						// and with a positive UpVector.Y any contact reaching here passes too.
						float h = CharacterNode.Position.Y + (CharacterNode.PhysicsBody.AABB_max.Y - CharacterNode.PhysicsBody.AABB_min.Y) / 2.0f;
						if (CI.Pos.Y < h) {
							return true;
						}
						if (((UpVector.Y > 0))) {
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Hook for subclasses, given the damage sphere name, the attack parent's power and the
		/// first contact; empty here.
		/// </summary>
		protected virtual void IveBeenHit (string DamageName, int Power, ContactInfo CI, GameObject AttackSphere)
		{
		}

		/// <summary>
		/// Hook for touching a KillEverything body; DeathVolume is null when that body's parent is
		/// not a GameDeathVolume.
		/// </summary>
		protected virtual void InstantDeath (ContactInfo CI, GameDeathVolume DeathVolume)
		{
		}

		/// <summary>
		/// Script objects are handled as attack or kill triggers and never as ground. Other objects
		/// count as ground only through contacts on the controller body. The state machine is
		/// notified last, after the ground state is updated.
		/// </summary>
		public override void OnCollisionBegin (Body HitBody, GameObject GameObject, ExtendableArray<ContactInfo> Info)
		{
			if (GameObject.ItemType == GameItemTypes.Script) {
				if (GameObject.AsPhysicsEntity.PhysicsBody.IsBodyType (BodyTypes.RayDetector)) {
					// A hit needs three things: an attack other than the one still inside
					// AttackRefreshTime, a touched damage sphere, and an attack from another team.
					// Only the first contact is passed on.
					if ((GameObject != LastAttack) && IsDamageSphere (HitBody) && AttackUtilities.FindAttackParent (GameObject).AttackTeam != AttackTeam) {
						LastAttack = GameObject;
						LastAttackTimer = AttackRefreshTime;
						IveBeenHit (CharacterNode.DamageSphereSearch (HitBody), AttackUtilities.FindAttackParent (GameObject).AttackPower, Info [0], GameObject);
					}
				}
				if (GameObject.AsPhysicsEntity.PhysicsBody.IsBodyType (BodyTypes.KillEverything)) {
					if (GameObject.ParentObject is GameDeathVolume) {
						InstantDeath (Info [0], (GameDeathVolume)GameObject.ParentObject);
					} else {
						InstantDeath (Info [0], null);
					}
				}
			}
			else {
				if (HitBody == ControllerPhysics) {
					for (int g = 0; g < Info.Count; g++) {
						GroundCheck (GameObject, Info [g]);
					}
				}
			}
			if (StateMachine != null) {
				StateMachine.OnCollisionBegin (HitBody, GameObject, Info);
			}
		}

		/// <summary>
		/// Re-runs ground detection for ongoing contacts, because PreEvents clears the ground state
		/// every frame; script objects are not filtered out here.
		/// </summary>
		public override void OnCollisionActive (Body HitBody, GameObject GameObject, ExtendableArray<ContactInfo> Info)
		{
			if (HitBody == ControllerPhysics) {
				for (int g = 0; g < Info.Count; g++) {
					GroundCheck (GameObject, Info [g]);
				}
			}
			if (StateMachine != null) {
				StateMachine.OnCollisionActive (HitBody, GameObject, Info);
			}
		}

		public override void OnCollisionEnd (Body HitBody, GameObject GameObject)
		{
			base.OnCollisionEnd (HitBody, GameObject);
			if (StateMachine != null) {
				StateMachine.OnCollisionEnd (HitBody, GameObject);
			}
		}

		public virtual void Initialize (UserCharacter Running_Player1)
		{
		}

		protected void FilterUserDirection ()
		{
			FilterUserDirection (UserDirection_L);
			FilterUserDirection (UserDirection_R);
		}

		/// <summary>
		/// Dead zone of 0.2 per axis: (0.15, 0.6) becomes (0, 0.6), but with SmoothAnalgue it stays
		/// (0.15, 0.6); (0.1, 0.15) becomes (0, 0) in both modes.
		/// </summary>
		protected virtual void FilterUserDirection (Vector2Class UserDirection)
		{
			float g = 0.20f;
			if (SmoothAnalgue) {
				if (Math.Abs (UserDirection.X) > g || Math.Abs (UserDirection.Y) > g) {
					return;
				}
			}
			if (Math.Abs (UserDirection.X) <= g) {
				UserDirection.X = 0.0f;
			}
			if (Math.Abs (UserDirection.Y) <= g) {
				UserDirection.Y = 0.0f;
			}
		}

		/// <summary>
		/// Input is filtered before the Locked check, so it is cleaned even while locked. The
		/// attack timer counts down by SecondsElapsed, and once it reaches zero the same attack may
		/// hit again.
		/// </summary>
		public override void  Animate (float SecondsElapsed)
		{
			FilterUserDirection ();
			if (Locked) {
				base.Animate (SecondsElapsed);
				return;
			}
			if (LastAttackTimer > 0.0f) {
				LastAttackTimer -= SecondsElapsed;
				if (LastAttackTimer <= 0.0f) {
					LastAttack = null;
				}
			}
			if (StateMachine != null) {
				StateMachine.Animate (SecondsElapsed, UserDirection_L, UserDirection_R, UserLTrigger, UserRTrigger);
			}
			base.Animate (SecondsElapsed);
		}

		/// <summary>
		/// Adds a vertical force equal to mass times gravity magnitude times the speed gap, divided
		/// by AccTime, which must be non-zero. Example: mass 2, gravity Y -9.8, speed 1, goal 3,
		/// AccTime 1 gives 2 * 9.8 * 2 = 39.2.
		/// </summary>
		internal void SetGoalVelocityY (float GoalSpeed, float AccTime = 1)
		{
			CharacterNode.PhysicsBody.GetVelocity (tempV);
			float speedy = tempV.Y;
			CharacterNode.PhysicsBody.GetGravityVector (tempV);
			float g = -tempV.Y;
			temp = CharacterNode.PhysicsBody.Mass * g * (GoalSpeed - speedy) / AccTime;
			tempV.SetValue (0.0f, temp, 0.0f);
			CharacterNode.PhysicsBody.AddForce (tempV);
		}

		/// <summary>
		/// Works like SetGoalVelocityY horizontally, with a fixed gain of 10 in place of gravity;
		/// the Y force is zero. Example: mass 1, X speed 2, goal 5, AccTime 0.5 gives an X force of
		/// 10 * 3 / 0.5 = 60.
		/// </summary>
		internal void SetGoalVelocityXZ (Vector3Class GoalVelocity, float AccTime = 1)
		{
			float SpotVelocity = 10;
			CharacterNode.PhysicsBody.GetVelocity (tempV);
			tempV.Y = 0.0f;
			tempV.X = CharacterNode.PhysicsBody.Mass * SpotVelocity * (GoalVelocity.X - tempV.X) / AccTime;
			tempV.Z = CharacterNode.PhysicsBody.Mass * SpotVelocity * (GoalVelocity.Z - tempV.Z) / AccTime;
			CharacterNode.PhysicsBody.AddForce (tempV);
		}

		internal void SetVelocityZero ()
		{
			tempV.SetValue (0.0f, 0.0f, 0.0f);
			CharacterNode.PhysicsBody.SetVelocity (tempV);
		}

		public override void  GetPosition (Vector3Class Result)
		{
			CharacterNode.GetPosition (Result);
		}

		public override void SetPosition (Vector3Class Value)
		{
			CharacterNode.SetPosition (Value);
		}

		public virtual void Pause ()
		{
		}

		public virtual void UnPause ()
		{
		}

		public virtual void Set2DLock (Vector3Class CharacterLock)
		{
			CharacterNode.PhysicsBody.SetXZConstraint (CharacterLock);
		}


		/// <summary>
		/// Returns the button's position in DownButtons, or -1 when it is not held.
		/// </summary>
		internal int DownButtonIndex (int Button)
		{
			for (int g = 0; g < DownButtons.Count; g++) {
				if (DownButtons [g] == Button) {
					return g;
				}
			}
			return -1;
		}

		public void ClearButtons ()
		{
			DownButtons.Clear ();
		}

		/// <summary>
		/// Returns true for a button already held, without reaching the state machine. A new press
		/// is recorded even when Locked or ButtonsActive is off, so a later ButtonUp still finds
		/// it, and it returns false.
		/// </summary>
		public virtual bool ButtonDown (UserInputButtons Button)
		{
			if (DownButtonIndex ((int)Button) >= 0) {
				return true;
			}
			DownButtons.Add ((int)Button);
			if (Locked || ButtonsActive == false) {
				return false;
			}
			if (StateMachine != null) {
				this.StateMachine.ButtonDown (Button);
			}
			return false;
		}

		/// <summary>
		/// Returns false for a button not recorded as held. Otherwise it removes the button and
		/// returns true, forwarding to the state machine only when not Locked; ButtonsActive is not
		/// checked.
		/// </summary>
		public virtual bool ButtonUp (UserInputButtons Button)
		{
			int g = DownButtonIndex ((int)Button);
			if (g < 0) {
				return false;
			}
			DownButtons.RemoveAt (g);
			if (Locked) {
				return true;
			}
			if (StateMachine != null) {
				this.StateMachine.ButtonUp (Button);
			}
			return true;
		}

		public bool ButtonIsDown (UserInputButtons Button)
		{
			return DownButtonIndex ((int)Button) >= 0;
		}

		protected bool AttackIsUrgentCheck ()
		{
			return false;
		}

		/// <summary>
		/// Sticks are added to the running totals, so several calls in one frame sum; the triggers
		/// are overwritten.
		/// </summary>
		public void AnalogueStick (Vector2Class WeightedDirection_L, Vector2Class WeightedDirection_R, float LTrigger, float RTrigger)
		{
			if (AnalogueActive == false) {
				return;
			}
			UserDirection_L.SetAs_Add (UserDirection_L, WeightedDirection_L);
			UserDirection_R.SetAs_Add (UserDirection_R, WeightedDirection_R);
			UserLTrigger = LTrigger;
			UserRTrigger = RTrigger;
		}

		public virtual AttackTeams AttackTeam {
			get {
				return GameObjectCollections.Attacks.AttackTeams.BadGuys;
			}
		}

		public override bool DoAnimate {
			get {
				return true;
			}
		}

		/// <summary>
		/// Unlike the other constructors, adds no character node and does not animate.
		/// </summary>
		internal GameCharacter (GameInstance GameInstance) : base (GameInstance)
		{
			SetDefaultValues ();
			InitDelegates();
			InitStateMachine();
		}

		/// <summary>
		/// The node is added before the setup hooks run; base.Animate skips this class's Animate
		/// override.
		/// </summary>
		public GameCharacter (GameInstance GameInstance, GameAnimatedBody CharacterNode) : base (GameInstance)
		{
			AddObject (CharacterNode);
			SetDefaultValues ();
			InitDelegates ();
			InitStateMachine ();
			base.Animate (0.0f);
		}

		public GameCharacter (GameInstance GameInstance, GameObjects.EntityNameStruct CharacterName) : base (GameInstance)
		{
			AddObject (GameObjects.Entity.GameObject.Create (GameInstance, GameItemTypes.Character, CharacterName));
			SetDefaultValues ();
			InitDelegates ();
			InitStateMachine ();
			// Calls the virtual Animate, which filters input and runs the state machine, unlike
			// the constructor above.
			Animate (0.0f);
		}

		/// <summary>
		/// Reads the six dictionaries in the order Write emits them, each as a count followed by
		/// key and value pairs. A repeated key overwrites the earlier value. Animations are
		/// preloaded after everything is read.
		/// </summary>
		public GameCharacter (GameInstance GameInstance, System.IO.BinaryReader breader, GameObjects.EntityNameStruct ItemName) : base (GameInstance, breader, ItemName)
		{
			SetDefaultValues ();
			InitDelegates ();
			InitStateMachine ();
			int g = breader.ReadInt32 ();
			for (int i = 0; i < g; i++) {
				CharacterAnimations [breader.ReadString ()] = new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo (GameInstance, breader);
			}
			g = breader.ReadInt32 ();
			for (int i = 0; i < g; i++) {
				CharacterBools [breader.ReadString ()] = breader.ReadBoolean ();
			}
			g = breader.ReadInt32 ();
			for (int i = 0; i < g; i++) {
				CharacterFloats [breader.ReadString ()] = breader.ReadSingle ();
			}
			g = breader.ReadInt32 ();
			for (int i = 0; i < g; i++) {
				CharacterSounds [breader.ReadString ()] = new SoundWrapper (breader, GameInstance);
			}
			g = breader.ReadInt32 ();
			for (int i = 0; i < g; i++) {
				CharacterCameraShake [breader.ReadString ()] = new CameraShakeClass (breader);
			}
			g = breader.ReadInt32 ();
			for (int i = 0; i < g; i++) {
				CharacterVibration [breader.ReadString ()] = new VibroClass (breader);
			}
			PreLoadAnimations ();
		}

		public override void Dispose ()
		{
			base.Dispose ();
			foreach (string key in CharacterSounds.Keys) {
				CharacterSounds [key].Dispose ();
			}
			if (StateMachine != null) {
				StateMachine.Dispose ();
			}
		}

		/// <summary>
		/// The order here must match the reading constructor, or loading misreads every later
		/// section.
		/// </summary>
		public override void Write (BinaryWriter bwriter)
		{
			base.Write (bwriter);
			bwriter.Write (CharacterAnimations.Count);
			foreach (string key in CharacterAnimations.Keys) {
				bwriter.Write (key);
				CharacterAnimations [key].Write (bwriter);
			}
			bwriter.Write (CharacterBools.Count);
			foreach (string key in CharacterBools.Keys) {
				bwriter.Write (key);
				bwriter.Write (CharacterBools [key]);
			}
			bwriter.Write (CharacterFloats.Count);
			foreach (string key in CharacterFloats.Keys) {
				bwriter.Write (key);
				bwriter.Write (CharacterFloats [key]);
			}
			bwriter.Write (CharacterSounds.Count);
			foreach (string key in CharacterSounds.Keys) {
				bwriter.Write (key);
				CharacterSounds [key].Write (bwriter);
			}
			bwriter.Write (CharacterCameraShake.Count);
			foreach (string key in CharacterCameraShake.Keys) {
				bwriter.Write (key);
				CharacterCameraShake [key].Write (bwriter);
			}
			bwriter.Write (CharacterVibration.Count);
			foreach (string key in CharacterVibration.Keys) {
				bwriter.Write (key);
				CharacterVibration [key].Write (bwriter);
			}
		}

		/// <summary>
		/// Keeps the physics body awake and unfrozen after the state machine is initialized.
		/// </summary>
		public virtual void Initialize ()
		{
			if (StateMachine != null) {
				StateMachine.Initialize (this);
			}
			CharacterNode.PhysicsBody.canSleep = false;
			CharacterNode.PhysicsBody.Frozen = false;
		}

		protected virtual void SetDefaultValues ()
		{
		}

		protected virtual void InitDelegates ()
		{
		}

		protected virtual void InitStateMachine ()
		{
		}

		/// <summary>
		/// Adds or overwrites entries from BaseCharacter and keeps this character's other keys.
		/// </summary>
		protected void CopyValues (GameCharacter BaseCharacter)
		{
			foreach (string key in BaseCharacter.CharacterAnimations.Keys) {
				CharacterAnimations [key] = BaseCharacter.CharacterAnimations [key];
			}
			foreach (string key in BaseCharacter.CharacterBools.Keys) {
				CharacterBools [key] = BaseCharacter.CharacterBools [key];
			}
			foreach (string key in BaseCharacter.CharacterFloats.Keys) {
				CharacterFloats [key] = BaseCharacter.CharacterFloats [key];
			}
			foreach (string key in BaseCharacter.CharacterSounds.Keys) {
				CharacterSounds [key] = BaseCharacter.CharacterSounds [key];
			}
			foreach (string key in BaseCharacter.CharacterCameraShake.Keys) {
				CharacterCameraShake [key] = BaseCharacter.CharacterCameraShake [key];
			}
			foreach (string key in BaseCharacter.CharacterVibration.Keys) {
				CharacterVibration [key] = BaseCharacter.CharacterVibration [key];
			}
		}

		/// <summary>
		/// Loads into memory only animations that are valid for this GameInstance.
		/// </summary>
		protected virtual void PreLoadAnimations()
		{
			foreach (GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo Anim in CharacterAnimations.Values) {
				if (Anim.IsValid (GameInstance)) {
					CharacterNode.LoadAnimationIntoMemory (Anim.Animation);
				}
			}
		}

		/// <summary>
		/// The first collection node, or null when it is not a GameAnimatedBody.
		/// </summary>
		public GameAnimatedBody CharacterNode {
			get {
				return (this.CollectionNodes [0] as GameAnimatedBody);
			}
		}

		public Vector3Class GetCharacterPosition {
			get {
				return CharacterNode.Position;
			}
		}

		public override CollectionTypes CollectionType {
			get {
				return CollectionTypes.Character;
			}
		}

		public override void Reset ()
		{
			base.Reset ();
			if (StateMachine != null) {
				StateMachine.Reset (this);
			}
		}
	}
}
