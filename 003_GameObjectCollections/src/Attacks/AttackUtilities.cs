/*
 * Builds hit volumes for attacks and walks a game object's parent chain to find the attack that
 * owns it. CreateAttackSphere wraps a primitive in a physics body that moves and is moved by
 * nothing, but is still checked for collisions and only reports hits against character bodies.
 * FindAttackParent lets collision code climb from a hit volume back to its attack.
 */
using GameObjectCollections.CharacterController.BugBallStates;
using GameObjectCollections.CharacterController;
using GameObjectCollections.CharacterController.StateMachine;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;
using MadMan3DPhysics;
using MadMan3DPhysics.Primitives;
using Base3DWrappers;
using GameObjectCollections.CharacterController.Fr33;

namespace GameObjectCollections.Attacks
{
    public static class AttackUtilities
    {
        public static GameEmptyPhysicsVolume CreateAttackSphere(GameInstance GameInstance,Primitive P) {
			// The body is created with a null parent and a 0 mass argument, so the next line must
			// point the body back at the wrapper object.
			GameEmptyPhysicsVolume NewGameObject = new GameEmptyPhysicsVolume(GameInstance,new Body(GameInstance.PhysicsWorld,(ParentInterface)null,P,0f));
			NewGameObject.PhysicsBody.ParentObject = NewGameObject;
			NewGameObject.PhysicsBody.AffectedByOtherBodies = false;
			NewGameObject.PhysicsBody.AffectOtherBodies = false;
			NewGameObject.PhysicsBody.AlwaysCheckForCollisions = true;
			NewGameObject.PhysicsBody.SetBodyType(BodyTypes.Damages);
			// Clearing first makes Character the only body type this volume collides with,
			// whatever the defaults were.
			NewGameObject.PhysicsBody.CollidableBodyTypes.Clear();
			NewGameObject.PhysicsBody.CollidableBodyTypes.Add(BodyTypes.Character);
			return NewGameObject;
		}
        /// <summary>
        /// Recurses up ParentObject until an object implements AttackInterface, so callers must
        /// pass an object that is, or descends from, an attack.
        /// </summary>
        public static AttackInterface FindAttackParent(GameObject GameObject) {
            if (GameObject is AttackInterface) {
                return (AttackInterface)GameObject;
            } else {
                return FindAttackParent(GameObject.ParentObject);
            }
        }
    }
}
