using System.Collections.Generic;
using Base3DWrappers;
using MadMan3DPhysics.Primitives;
using Microsoft.Xna.Framework;

namespace MadMan3DPhysics
{
    /// <summary>
    /// Rigid-body state and motion: pose, velocity, gravity, forces, mass and freezing, and the
    /// primitives that give the body its bounds. A mass of zero or less is static: it is never
    /// moved by the world, only by its owner.
    /// </summary>
    public class RigidBody
    {
        internal Vector3 Pos;
        internal Matrix Rot = Matrix.Identity;
        internal Vector3 Vel;
        private Vector3 AngVel;
        private Vector3 Gravity = new Vector3(0, -10, 0);
        private Vector3 Force;
        private float mass;
        private Vector3Class xzConstraint = Vector3Class.Create();
        private float XZLockValue;
        private Vector3Class aabbMin = Vector3Class.Create();
        private Vector3Class aabbMax = Vector3Class.Create();
        private float boundingRadius;
        private Vector3Class TempPosition = Vector3Class.Create();
        private MatrixClass TempRotation = MatrixClass.Create();
        internal LockInterface LockOwner;

        protected Primitive[] debugPrimitives = new Primitive[0];
        protected Primitive[] CollisionOnlyPrimitives = new Primitive[0];
        protected Primitive BoundingBoxPrimitive;
        internal readonly List<Primitive> ActivePrimitives = new List<Primitive>();

        public float MaxSpeed = float.MaxValue;
        public bool DisableRotation;
        /// <summary>
        /// Bodies never sleep here, so this only records the wish.
        /// </summary>
        public bool canSleep = true;
        public bool Frozen;

        public Vector3Class AABB_min { get { return aabbMin; } }
        public Vector3Class AABB_max { get { return aabbMax; } }
        public float BoundingRadius { get { return boundingRadius; } }
        public float Mass { get { return mass; } }

        /// <summary>
        /// The axis along which motion is locked; empty when unconstrained.
        /// </summary>
        public Vector3Class XZConstraint { get { return xzConstraint; } }

        /// <summary>
        /// Simulated by the world: massive and not frozen.
        /// </summary>
        internal bool Moving { get { return mass > 0 && !Frozen; } }

        internal Vector3 MovingVelocity { get { return Moving ? Vel : Vector3.Zero; } }

        public void SetMass(float Mass)
        {
            mass = Mass;
        }

        public void AddForce(Vector3Class Value)
        {
            AddForce(Value, ForceTypes.Continous);
        }

        public void AddForce(Vector3Class Value, ForceTypes Type)
        {
            Force += Value.BaseVector;
        }

        public void Freeze()
        {
            Frozen = true;
        }

        public void UnFreeze()
        {
            Frozen = false;
        }

        /// <summary>
        /// Freezes the body until Owner, told of each body that strikes it, releases it.
        /// </summary>
        public void FreezeLock(LockInterface Owner)
        {
            LockOwner = Owner;
            Frozen = true;
        }

        public void FreezeUnLock()
        {
            LockOwner = null;
            Frozen = false;
        }

        public void GetGravityVector(Vector3Class Result)
        {
            Result.BaseVector = Gravity;
        }

        public void SetGravityVector(Vector3Class Value)
        {
            Gravity = Value.BaseVector;
        }

        public void GetNonScaledTransform(MatrixClass Result)
        {
            Result.BaseMatrix = Rot;
            Result.BaseMatrix.Translation = Pos;
        }

        public void GetNonScaledTransformInv(MatrixClass Result)
        {
            GetNonScaledTransform(Result);
            Result.Invert();
        }

        public void SetNonScaledTransform(MatrixClass Value)
        {
            Pos = Value.BaseMatrix.Translation;
            XZLockValue = Vector3.Dot(Pos, xzConstraint.BaseVector);
            SetRotation(Value);
        }

        public void GetPosition(Vector3Class Result)
        {
            Result.BaseVector = Pos;
        }

        public void SetPosition(Vector3Class Value)
        {
            Pos = Value.BaseVector;
            XZLockValue = Vector3.Dot(Pos, xzConstraint.BaseVector);
            GenerateAABB();
        }

        public void GetRotation(MatrixClass Result)
        {
            Result.BaseMatrix = Rot;
        }

        public void SetRotation(MatrixClass Value)
        {
            Rot = Value.BaseMatrix;
            Rot.Translation = Vector3.Zero;
            GenerateAABB();
        }

        public void GetVelocity(Vector3Class Result)
        {
            Result.BaseVector = Vel;
        }

        public void SetVelocity(Vector3Class Value)
        {
            Vel = Value.BaseVector;
        }

        public void SetAngularVelocity(Vector3Class Value)
        {
            AngVel = Value.BaseVector;
        }

        /// <summary>
        /// Locks motion along Axis at the body's current place on it, which SetPosition moves;
        /// an empty axis unlocks.
        /// </summary>
        public void SetXZConstraint(Vector3Class Axis)
        {
            xzConstraint.SetValue(Axis);
            if (!xzConstraint.IsEmpty())
            {
                xzConstraint.Normalize();
                XZLockValue = Vector3.Dot(Pos, xzConstraint.BaseVector);
            }
        }

        /// <summary>
        /// One step of motion: gravity and the forces added since the last step change the
        /// velocity, which is capped at MaxSpeed, and the velocity moves the body.
        /// </summary>
        internal void Integrate(float SecondsElapsed)
        {
            if (Moving)
            {
                Vel += (Gravity + Force / mass) * SecondsElapsed;
                Vector3 Axis = xzConstraint.BaseVector;
                Vel -= Vector3.Dot(Vel, Axis) * Axis;
                float Speed = Vel.Length();
                if (Speed > MaxSpeed)
                {
                    Vel *= MaxSpeed / Speed;
                }
                Pos += Vel * SecondsElapsed;
                Pos += (XZLockValue - Vector3.Dot(Pos, Axis)) * Axis;
                float Spin = AngVel.Length();
                if (!DisableRotation && Spin > 0)
                {
                    Rot *= Matrix.CreateFromAxisAngle(AngVel / Spin, Spin * SecondsElapsed);
                }
            }
            Force = Vector3.Zero;
        }

        /// <summary>
        /// Chooses the primitives that collide: the enabled collision-only primitives if any were
        /// set, else the enabled body primitives, else the activated bounding box.
        /// </summary>
        public void OnUpdatePrimitives()
        {
            ActivePrimitives.Clear();
            foreach (Primitive P in CollisionOnlyPrimitives.Length > 0 ? CollisionOnlyPrimitives : debugPrimitives)
            {
                if (P.Enabled)
                {
                    ActivePrimitives.Add(P);
                }
            }
            if (ActivePrimitives.Count == 0 && BoundingBoxPrimitive != null)
            {
                ActivePrimitives.Add(BoundingBoxPrimitive);
            }
            GenerateAABB();
        }

        /// <summary>
        /// Moves the active primitives to the body's pose and rebuilds the bounds around them;
        /// with none the bounds shrink to the body's position.
        /// </summary>
        public void GenerateAABB()
        {
            Vector3 Min = Pos, Max = Pos;
            boundingRadius = 0;
            GetPosition(TempPosition);
            GetRotation(TempRotation);
            for (int i = 0; i < ActivePrimitives.Count; i++)
            {
                Vector3 PMin, PMax;
                ActivePrimitives[i].UpdateWorld(TempPosition, TempRotation);
                ActivePrimitives[i].GetWorldBounds(out PMin, out PMax);
                Min = i == 0 ? PMin : Vector3.Min(Min, PMin);
                Max = i == 0 ? PMax : Vector3.Max(Max, PMax);
                float Reach = Vector3.Distance(ActivePrimitives[i].Position.BaseVector, Pos)
                    + (ActivePrimitives[i] is Sphere_Geometry ? ((Sphere_Geometry)ActivePrimitives[i]).Radius : ActivePrimitives[i].HalfExtents.Length());
                boundingRadius = System.Math.Max(boundingRadius, Reach);
            }
            aabbMin.BaseVector = Min;
            aabbMax.BaseVector = Max;
        }
    }
}
