/*
 * Wraps a supplied physics body as an entity that is never drawn and reports itself as a physics
 * volume. The reading constructor and Write handle only the data of the base class. GetDirection
 * gives the body's local X axis turned into world space by the body's current non-scaled
 * transform.
 */
using System;
using System.IO;
using MadMan3DPhysics;
using MadMan3DPhysics.Primitives;
using Base3DWrappers;
using Utilities;

namespace GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume
{
    public class GameEmptyPhysicsVolume : GamePhysicsEntity
    {
        public GameEmptyPhysicsVolume(GameInstance GameInstance, Body PhysicsBody)
            : base(GameInstance)
        {
            this.PhysicsBody = PhysicsBody;
        }

        public override GameItemTypes ItemType
        {
            get
            {
                return GameItemTypes.PhysicsVolume;
            }
        }

        /// <summary>
        /// Result is overwritten with the unit X vector and then transformed as a normal, so only
        /// the rotation of the transform affects it and its translation does not. PhysicsBody must
        /// be a RigidBody, or the cast throws InvalidCastException.
        /// </summary>
        public void GetDirection(Vector3Class Result)
        {
            Result.SetValue(1, 0, 0);
            ((RigidBody)PhysicsBody).GetNonScaledTransform(tempM);
            Result.SetAs_TransformNormal(Result, tempM);
        }

        public override void GetDrawableObjects(ExtendableArray<AlphaMeshClass>[] MeshLevels)
        {          
        }

        public override void Draw(MadMan3D.Definitions.MadShaders.DrawOrder Level)
        {
            throw new Exception("The method or operation is not implemented.");
        }


        public GameEmptyPhysicsVolume(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)                                
        {          
        }

        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
        }
    }
}
