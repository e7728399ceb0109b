/*
 * Adds player state to GameCharacter: Active, Invincible or Dead, plus score, rage and weapon
 * counters and a death callback. After the base collision handling it detects power-ups, passing
 * any object whose top-level parent is a power-up collection to PowerUpCheck, which uses it.
 */
using System.IO;
using GameObjectCollections.Attacks;
using GameObjectCollections.PowerUp;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using MadMan3D.Definitions;
using Utilities;
namespace GameObjectCollections.CharacterController
{
	public class UserCharacter : GameCharacter
	{
		public UserStates UserState;
		public OnDeadCallbackDel OnDeadCallback;
		public int Score;
		public int RageCount;
		public int WeaponIndex;

		public UserCharacter (GameInstance GameInstance) : base (GameInstance)
		{
		}

		public UserCharacter (GameInstance GameInstance, GameAnimatedBody CharacterNode) : base (GameInstance, CharacterNode)
		{
		}

		public UserCharacter (GameInstance GameInstance, System.IO.BinaryReader breader, EntityNameStruct ItemName) : base (GameInstance, breader, ItemName)
		{
		}

		public bool IsDead {
			get {
				return UserState == UserStates.Dead;
			}
		}

		/// <summary>
		/// Marks the user dead before calling the callback; returns the callback's result, or true
		/// when no callback is set.
		/// </summary>
		protected bool OnDead ()
		{
			this.UserState = UserStates.Dead;
			if (OnDeadCallback != null) {
				
				return OnDeadCallback ();
			}
			return true;
		}

		public virtual void Revive ()
		{
			this.UserState = UserStates.Active;
		}

		/// <summary>
		/// Always true without a camera; with a camera the base test decides.
		/// </summary>
		public override bool IsVisibleByCamera ()
		{
			return true;
		}

		public override bool IsVisibleByCamera (MadMan3D.Definitions.MadCamera.CameraInfo Camera)
		{
			return base.IsVisibleByCamera (Camera);
		}

		public virtual void BeginRage ()
		{
		}

		public virtual void EnemyKilled (GameObject Weapon)
		{
		}

		protected virtual void PowerUpCheck (MadMan3DPhysics.Body HitNode, GamePowerUp PowerUp)
		{
			PowerUp.Use ();
		}

		public override void OnCollisionBegin (MadMan3DPhysics.Body HitBody, GameObject GameObject, ExtendableArray<MadMan3DPhysics.ContactInfo> Info)
		{
			base.OnCollisionBegin (HitBody, GameObject, Info);

			// The top-level parent must be a collection of type PowerUp; the base handling has
			// already run by this point.
			if (GameObject.TopLevelParent.ItemType == GameItemTypes.Collection && ((BaseCollection)GameObject.TopLevelParent).CollectionType == CollectionTypes.PowerUp) {

				PowerUpCheck (HitBody, GameObject.TopLevelParent as GamePowerUp);
			}


		}

		public enum UserStates
		{
			Active = 0,
			Invincible = 1,
			Dead = 2,
		}

		public delegate bool OnDeadCallbackDel ();

	}
}
