/*
 * Lays down what every enemy must supply (death state, revive, reset, enabling and which kinds of
 * remains it can show) and ties camera visibility to it. A living enemy is always visible to the
 * camera, and a dead one stays visible only if it can show temporary or permanent remains.
 */
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
using Base3DWrappers;
using System.IO;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;

using MadMan3D.Definitions.MadCamera;

namespace GameObjectCollections.CharacterController
{
    /// <summary>
    /// Provides the basic stuff an enemy should have in order to work in
    /// the encounters collection.
    /// </summary>
    public abstract class EnemyCharacter
        : GameCharacter
    {

        #region abstract members

        public abstract bool IsDead
        {
            get;
        }

        public UserCharacter Opponent;

        public abstract void Revive(Vector3Class Position, bool ResetAll);

        public abstract void Reset(Vector3Class Position);

        public abstract void SetEnabled(bool Enable, bool ImmediateAggro = false);

        /// <summary>
        /// Enemy is able to display a temp remains
        /// </summary>
        public abstract bool HasTemporaryRemains
        {
            get;
        }

        /// <summary>
        /// Enemy is able to display permanent remains
        /// </summary>
        public abstract bool HasPermanentRemains
        { 
            get;
        }
        #endregion


        public EnemyCharacter(GameInstance GameInstance)
            : base(GameInstance)
        {
        }
        public EnemyCharacter(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
        }

        #region public methods

        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);
        }
        #endregion

        public override bool IsVisibleByCamera()
        {
            // Example: a dead enemy with only permanent remains gives (false || false || true) =
            // true, so it is still drawn.
            return ((!IsDead) || HasTemporaryRemains || HasPermanentRemains);
        }

        public override void VisibleCheck()
        {
            base.VisibleCheck();
            // The base check runs first and this line then overwrites the result it stored, so the
            // death and remains rule is what this call leaves behind.
            this.VisibleCheckResult = IsVisibleByCamera();
        }
    }
}
