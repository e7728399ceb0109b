/*
 * Wraps one empty physics volume and turns it into a trigger that detects only character bodies.
 * It also holds flags for killing in air and always killing, plus an optional spawn point name.
 * Both constructors end in Init, so a volume loaded from a stream is configured the same way as a
 * freshly built one.
 */
using System.IO;

using Base3DWrappers;
using MadMan3D.Definitions.MadShaders;
using MadMan3D.Definitions.MadMesh;

using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;

using Utilities;

namespace GameObjectCollections.DeathVolume
{
    public class GameDeathVolume : BaseCollection
    {
        public string SpawnPoint;
        /// <summary>
        /// These defaults apply to newly built volumes; the streaming constructor overwrites both.
        /// </summary>
        public bool AlwaysKill = true;
        public bool DeathInAir = true;

        public GameDeathVolume(GameInstance GameInstance, GameEmptyPhysicsVolume Volume)
            : base(GameInstance)
        {
            AddObject(Volume);

            Init();
        }

        /// <summary>
        /// Assumes node 0 is the physics volume. The body neither pushes nor is pushed by other
        /// bodies but is always checked for collisions, so it reports overlaps without any physical
        /// response.
        /// </summary>
        public void Init()
        {
            // Every death volume gets this same item name, replacing any name that was read from
            // the stream.
            this.ItemName.Name = "deathvolume";

            this.CollectionNodes[0].AsPhysicsEntity.PhysicsBody.AffectOtherBodies = false;
            this.CollectionNodes[0].AsPhysicsEntity.PhysicsBody.AffectedByOtherBodies = false;
            this.CollectionNodes[0].AsPhysicsEntity.PhysicsBody.AlwaysCheckForCollisions = true;
            this.CollectionNodes[0].AsPhysicsEntity.PhysicsBody.SetBodyType(MadMan3DPhysics.BodyTypes.Trigger);
            // Clearing the list first leaves Character as the only collidable body type.
            this.CollectionNodes[0].AsPhysicsEntity.PhysicsBody.CollidableBodyTypes.Clear();
            this.CollectionNodes[0].AsPhysicsEntity.PhysicsBody.CollidableBodyTypes.Add(MadMan3DPhysics.BodyTypes.Character);
        }

        public override CollectionTypes CollectionType { get { return CollectionTypes.DeathVolume; } }

        public GameEmptyPhysicsVolume PhysicsVolume { get { return (GameEmptyPhysicsVolume)CollectionNodes[0]; } }

        #region - File IO -

        public GameDeathVolume(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            // Read order must match Write: DeathInAir, AlwaysKill, then a flag and the spawn point
            // string.
            DeathInAir = breader.ReadBoolean();
            AlwaysKill = breader.ReadBoolean();

            if (breader.ReadBoolean())
                SpawnPoint = breader.ReadString();
            
            Init();
        }

        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);

            bwriter.Write(DeathInAir);
            bwriter.Write(AlwaysKill);

            // An empty spawn point is written as absent, so it reads back as null rather than as
            // an empty string.
            if (string.IsNullOrEmpty(SpawnPoint))
                bwriter.Write(false);
            else
            {
                bwriter.Write(true);
                bwriter.Write(SpawnPoint);
            }
        }
        #endregion

    }
}
