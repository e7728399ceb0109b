using System.IO;
using Base3DWrappers;
using MadMan3D.Definitions;
using MadMan3DPhysics.Primitives;
using Microsoft.Xna.Framework;
using Utilities;

namespace MadMan3DPhysics
{
    /// <summary>
    /// A body in a PhysicsWorld: its owner, its collision settings and filters, serialisation and
    /// the network updates. It joins the world when made and leaves it when disposed.
    /// </summary>
    public class Body : RigidBody
    {
        private static int NextId;
        internal readonly int Id = System.Threading.Interlocked.Increment(ref NextId);
        private PhysicsWorld World;
        internal bool OutsideWorld;
        internal int TypeMask = 1 << (int)BodyTypes.None;
        private bool disposed;

        public ParentInterface ParentObject;
        public bool Enabled = true;
        /// <summary>
        /// No collision volume: the body only carries a transform.
        /// </summary>
        public bool EmptyOverride;
        public bool AffectOtherBodies = true;
        public bool AffectedByOtherBodies = true;
        public bool ReportCollisions;
        /// <summary>
        /// Tested even when massless or frozen.
        /// </summary>
        public bool AlwaysCheckForCollisions;
        public bool DontCollideWithSameTopLevelParent;
        /// <summary>
        /// Kept for its setters; the world knows nothing of what the camera sees, so it is not
        /// applied.
        /// </summary>
        public bool OnlyCollideWithVisible;
        /// <summary>
        /// Collides as its bounding box.
        /// </summary>
        public bool CollideOOBBOnly;
        public bool RayCastEnabled;
        /// <summary>
        /// Read by the game's movement code; contacts here apply no friction of their own.
        /// </summary>
        public float Friction = 1;
        public float Elasticity;
        public readonly CollidableTypes CollidableBodyTypes = new CollidableTypes();

        private Vector3 NetPosition, NetVelocity;
        private float NetTimer;
        public float NetUpdate_PositionTimeInSeconds;

        public Body(PhysicsWorld World, ParentInterface Parent, Primitive Shape, float Mass)
        {
            debugPrimitives = new Primitive[] { Shape };
            SetMass(Mass);
            Join(World, Parent);
        }

        /// <summary>
        /// Reads what Write writes.
        /// </summary>
        public Body(PhysicsWorld World, ParentInterface Parent, BinaryReader breader, RenderControllerInterface RenderController)
        {
            debugPrimitives = new Primitive[breader.ReadInt32()];
            for (int i = 0; i < debugPrimitives.Length; i++)
            {
                debugPrimitives[i] = Primitive.Read(breader, RenderController);
            }
            Vector3Class V = SerialUtilities.ReadVector3(breader);
            SetPosition(V);
            SetRotation(SerialUtilities.ReadMatrix(breader));
            SetMass(breader.ReadSingle());
            Friction = breader.ReadSingle();
            Elasticity = breader.ReadSingle();
            SerialUtilities.ReadVector3(breader, V);
            SetGravityVector(V);
            AffectOtherBodies = breader.ReadBoolean();
            AffectedByOtherBodies = breader.ReadBoolean();
            ReportCollisions = breader.ReadBoolean();
            EmptyOverride = breader.ReadBoolean();
            TypeMask = breader.ReadInt32();
            CollidableBodyTypes.Read(breader);
            Join(World, Parent);
        }

        private void Join(PhysicsWorld World, ParentInterface Parent)
        {
            this.World = World;
            ParentObject = Parent;
            OnUpdatePrimitives();
            World.Add(this);
        }

        public void Write(BinaryWriter bwriter)
        {
            bwriter.Write(debugPrimitives.Length);
            foreach (Primitive P in debugPrimitives)
            {
                P.Write(bwriter);
            }
            Vector3Class V = Vector3Class.Create();
            MatrixClass M = MatrixClass.Create();
            GetPosition(V);
            SerialUtilities.Write(bwriter, V);
            GetRotation(M);
            SerialUtilities.Write(bwriter, M);
            bwriter.Write(Mass);
            bwriter.Write(Friction);
            bwriter.Write(Elasticity);
            GetGravityVector(V);
            SerialUtilities.Write(bwriter, V);
            bwriter.Write(AffectOtherBodies);
            bwriter.Write(AffectedByOtherBodies);
            bwriter.Write(ReportCollisions);
            bwriter.Write(EmptyOverride);
            bwriter.Write(TypeMask);
            CollidableBodyTypes.Write(bwriter);
        }

        public bool Disposed { get { return disposed; } }

        public void Dispose(RenderControllerInterface RenderController)
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            World.Remove(this);
            foreach (Primitive P in debugPrimitives)
            {
                P.Dispose(RenderController);
            }
        }

        public void SetBodyType(params BodyTypes[] Types)
        {
            TypeMask = 0;
            foreach (BodyTypes Type in Types)
            {
                TypeMask |= 1 << (int)Type;
            }
        }

        public bool IsBodyType(BodyTypes Type)
        {
            return (TypeMask & (1 << (int)Type)) != 0;
        }

        public Primitive[] DebugPrimitives { get { return debugPrimitives; } }

        /// <summary>
        /// Primitives that collide in place of the body's own, which stay for drawing.
        /// </summary>
        public void SetCollisionOnlyPrimitives(Primitive[] Primitives)
        {
            CollisionOnlyPrimitives = Primitives;
            OnUpdatePrimitives();
        }

        /// <summary>
        /// Gives the body a box hull, used whenever no other primitive is enabled: Box, or when it
        /// is null a box around all the body's primitives. Returns the box in use.
        /// </summary>
        public Primitive ActivateCollisionBoundingBox(Primitive Box)
        {
            if (Box == null)
            {
                Vector3 Min = Vector3.Zero, Max = Vector3.Zero;
                bool First = true;
                foreach (Primitive[] Set in new Primitive[][] { debugPrimitives, CollisionOnlyPrimitives })
                {
                    foreach (Primitive P in Set)
                    {
                        Vector3 PMin, PMax;
                        P.GetLocalBounds(out PMin, out PMax);
                        Min = First ? PMin : Vector3.Min(Min, PMin);
                        Max = First ? PMax : Vector3.Max(Max, PMax);
                        First = false;
                    }
                }
                Vector3Class Center = Vector3Class.Create();
                Center.BaseVector = (Min + Max) * 0.5f;
                Vector3Class Size = Vector3Class.Create();
                Size.BaseVector = Max - Min;
                Box = new Box_Geometry(MatrixClass.CreateFromIdentity(), Center, Size);
            }
            BoundingBoxPrimitive = Box;
            OnUpdatePrimitives();
            return Box;
        }

        public void DebugDraw(RenderControllerInterface RenderController, ColorClass Color, bool WireFrame = false, bool Translucent = false)
        {
            for (int i = 0; i < ActivePrimitives.Count; i++)
            {
                ActivePrimitives[i].DebugDraw(RenderController, Color, WireFrame, Translucent);
            }
        }

        public void NetWrite(BinaryWriter bwriter)
        {
            bwriter.Write(Pos.X); bwriter.Write(Pos.Y); bwriter.Write(Pos.Z);
            bwriter.Write(Vel.X); bwriter.Write(Vel.Y); bwriter.Write(Vel.Z);
        }

        /// <summary>
        /// Reads a remote state, moved on by Lag seconds. The body takes the velocity at once and
        /// glides to the position over NetUpdate_PositionTimeInSeconds.
        /// </summary>
        public void NetUpdate(BinaryReader breader, float Lag)
        {
            NetPosition = new Vector3(breader.ReadSingle(), breader.ReadSingle(), breader.ReadSingle());
            NetVelocity = new Vector3(breader.ReadSingle(), breader.ReadSingle(), breader.ReadSingle());
            NetPosition += NetVelocity * Lag;
            Vel = NetVelocity;
            NetTimer = NetUpdate_PositionTimeInSeconds;
            if (NetTimer <= 0)
            {
                NetUpdateImmediate();
            }
        }

        public void NetUpdateImmediate()
        {
            NetTimer = 0;
            Pos = NetPosition;
            GenerateAABB();
        }

        /// <summary>
        /// One world step: motion, then the glide toward the last network position.
        /// </summary>
        internal void Step(float SecondsElapsed)
        {
            Integrate(SecondsElapsed);
            if (NetTimer > 0)
            {
                NetPosition += NetVelocity * SecondsElapsed;
                Pos += (NetPosition - Pos) * System.Math.Min(1, SecondsElapsed / NetTimer);
                NetTimer -= SecondsElapsed;
            }
            GenerateAABB();
        }
    }
}
