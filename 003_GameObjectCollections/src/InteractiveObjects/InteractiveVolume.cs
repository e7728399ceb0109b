/*
 * Wraps one empty physics volume as a placeable region. A combinable bit-flag type tags what the
 * region is for, and it keeps a surface normal stored in the volume's local frame. It is built
 * either from a binary stream or from scratch around a box body. Both paths leave the body static,
 * OOBB-only and colliding only with dynamic bodies. Other code finds the owning volume of any
 * object with FindInteractiveParent, tests flags with IsIType, reads the world-space Normal and,
 * for warps, searches sibling nodes for a WarpFrom partner.
 */
using System.IO;
using Base3DWrappers;
using MadMan3DPhysics;
using MadMan3DPhysics.Primitives;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Connections;
using Utilities;
using GameObjects;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;
using GameObjects.Entity;

namespace GameObjectCollections.InteractiveObjects
{
    public class InteractiveVolume : BaseCollection
    {
        /// <summary>
        /// Members other than None are distinct powers of two so they can be combined, for example
        /// WallRun | Ledge is 18; the enum has no Flags attribute, so ToString on a combined value
        /// yields the number instead of member names.
        /// </summary>
        public enum InteractiveVolumeTypes { None=0, Trigger = 1, WallRun = 2, WallJump = 4, CeilingHang = 8, Ledge = 16, DeathVolume=32, DeathVolume2Part=64, WarpTo=128, WarpFrom=256 }
        InteractiveVolumeTypes InteractiveVolumeType;

        public InteractiveVolume(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            // Volume is read straight after the base constructor, so the base must already have
            // filled CollectionNodes[0] from the stream.
            Volume.PhysicsBody.CollideOOBBOnly = true;
            Volume.PhysicsBody.DontCollideWithSameTopLevelParent = true;
            Volume.PhysicsBody.SetBodyType(BodyTypes.Collision_Static);

            Volume.PhysicsBody.CollidableBodyTypes.Clear();
            Volume.PhysicsBody.CollidableBodyTypes.Add(BodyTypes.Collision_Dynamic);
            
            // Read order is base data, then the local normal, then the type as Int32; Write emits
            // the same three in the same order, and both must stay in step.
            SerialUtilities.ReadVector3(breader, RawNormal);

            InteractiveVolumeType = (InteractiveVolumeTypes)breader.ReadInt32();
            
            ItemName.Name = "Interactive Volume "+InteractiveVolumeType.ToString();
        }

        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            SerialUtilities.Write(bwriter, RawNormal);
            bwriter.Write((int)InteractiveVolumeType);
        }

        /// <summary>
        /// Casts the first collection node, so that node must be a GameEmptyPhysicsVolume; the
        /// parameterless constructor adds it through AddObject.
        /// </summary>
        public GameEmptyPhysicsVolume Volume
        { get { return (GameEmptyPhysicsVolume)CollectionNodes[0]; } }

        public InteractiveVolume(GameInstance GameInstance)
            :base(GameInstance)
        {
            Body BoundingBody;
            BoundingBody = new Body(GameInstance.PhysicsWorld, null,
                new Box_Geometry(MatrixClass.CreateFromIdentity(), Vector3Class.Create(), Vector3Class.Create(1f, 1f, 1f)),
                0);

            BoundingBody.DontCollideWithSameTopLevelParent = true;
            BoundingBody.AffectedByOtherBodies = false;

            BoundingBody.AffectOtherBodies = false;

            BoundingBody.CollidableBodyTypes.Clear();
            BoundingBody.CollidableBodyTypes.Add(BodyTypes.Collision_Dynamic);

            // The body type is set to dynamic here and then to static below; the last call wins,
            // so the body ends up static like the stream-built variant.
            BoundingBody.SetBodyType(BodyTypes.Collision_Dynamic);

            BoundingBody.DontCollideWithSameTopLevelParent = true;
            BoundingBody.ReportCollisions = true;
            BoundingBody.CollideOOBBOnly = true;
            BoundingBody.SetBodyType(BodyTypes.Collision_Static);

            BoundingBody.CollidableBodyTypes.Clear();
            BoundingBody.CollidableBodyTypes.Add(BodyTypes.Collision_Dynamic);
            
            AddObject(new GameEmptyPhysicsVolume(GameInstance, BoundingBody));
            ItemName.Name = "Interactive Volume";
        }

        public void SetIType(InteractiveVolumeTypes Val)
        { InteractiveVolumeType = Val; }
        /// <summary>
        /// True when any bit is shared: for type 18, IsIType(Ledge) gives 18 &amp; 16 = 16 &gt; 0,
        /// while IsIType(None) is always false.
        /// </summary>
        public bool IsIType(InteractiveVolumeTypes Test)
        { return (InteractiveVolumeType & Test) > 0; }

        #region Normal
        /// <summary>
        /// RawNormal is stored in the body's local frame so it turns with the volume; both vectors
        /// default to straight up.
        /// </summary>
        Vector3Class RawNormal = Vector3Class.Create(0, 1, 0);
        Vector3Class normal = Vector3Class.Create(0, 1, 0);
        public Vector3Class Normal
        {
            // Maps the local normal through the unscaled transform; the same normal instance is
            // returned on every get and is overwritten by the next one.
            get
            {                
                ((RigidBody)Volume.PhysicsBody).GetNonScaledTransform(tempM);
                
                normal.SetAs_TransformNormal(RawNormal, tempM);
                
                return normal;
            }
            // Stores a world-space normal by mapping it back through the inverse unscaled
            // transform into RawNormal.
            set
            {
                ((RigidBody)Volume.PhysicsBody).GetNonScaledTransformInv(tempM);
                RawNormal.SetAs_TransformNormal(value, tempM);
            }
        }
        #endregion

        public override CollectionTypes CollectionType
        { get { return CollectionTypes.InteractiveVolume; } }

        /// <summary>
        /// Walks up the ParentObject links and returns the first InteractiveVolume, which may be
        /// the object itself, or null when the chain ends without one.
        /// </summary>
        public static InteractiveVolume FindInteractiveParent(GameObject GameObject)
        {
            if (GameObject == null)
                return null;
            else if (GameObject is InteractiveVolume)
                return (InteractiveVolume)GameObject;
            else
                return FindInteractiveParent(GameObject.ParentObject);
        }

        #region physics collisions
        public override void Connect(ConnectionSphere connectionSphere)
        {
            // Connection calls are forwarded to the single inner volume.
            Volume.Connect(connectionSphere);
        }
        public override void Connect(ConnectionSphere connectionSphere, MatrixClass Offset)
        {
            Volume.Connect(connectionSphere, Offset);
        }
        public override void Disconnect()
        {
            Volume.Disconnect();
        }

        public void DrawPhysics()
        {
            // Each later match overrides earlier ones, so with several flags the last matching
            // check wins and Trigger takes precedence over all; the DeathVolume types have no
            // check and keep the default colour.
            ColorClass tempC = new ColorClass(255, 0, 0, 0);
            if (IsIType(InteractiveVolumeTypes.WallRun))
                tempC = new ColorClass(100, 255, 0, 0);
            if (IsIType(InteractiveVolumeTypes.WallJump))
                tempC = new ColorClass(100, 0, 255, 0);
            if (IsIType(InteractiveVolumeTypes.CeilingHang))
                tempC = new ColorClass(100, 0, 0, 255);
            if (IsIType(InteractiveVolumeTypes.Ledge))
                tempC = new ColorClass(100, 0, 255, 255);
            if (IsIType(InteractiveVolumeTypes.WarpTo))
                tempC = new ColorClass(100, 255, 255, 0);
            if (IsIType(InteractiveVolumeTypes.WarpFrom))
                tempC = new ColorClass(100, 0, 255, 255);    
            if (IsIType(InteractiveVolumeTypes.Trigger))
                tempC = new ColorClass(100, 255, 0, 0);
            Volume.DrawPhysics(false, tempC);
        }
        #endregion

        public InteractiveVolume FindPairedWarp()
        {
            // The parent must be a ComplexCollection, or the cast throws.
            ComplexCollection parentCollection = (ComplexCollection)this.ParentObject;
            for (int x = 0; x < parentCollection.CollectionNodes.Length; x++)
                if (parentCollection.CollectionNodes[x] is InteractiveVolume)
                {
                    InteractiveVolume IV = (InteractiveVolume)parentCollection.CollectionNodes[x];
                    // Returns the first sibling volume other than this one that carries WarpFrom,
                    // whatever this volume's own type is; null when there is none.
                    if (IV!=this && IV.IsIType(InteractiveVolumeTypes.WarpFrom))
                        return IV;
                }
                
            return null; 
        }
    }
}
