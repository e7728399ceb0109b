using Base3DWrappers;
using MadMan3D.Definitions.MadCamera;
using Microsoft.Xna.Framework;
using Utilities;

namespace MadMan3DPhysics
{
    /// <summary>
    /// The kinds a body can be; a body holds a set of them and CollidableTypes filters on them.
    /// </summary>
    public enum BodyTypes
    {
        None, Attack, AttackBody, AudioTracker, Bullet, Capsule, Character, CharacterBody, Collision_Dynamic,
        Collision_Static, Cube, Damages, Dynamic, Environment, Immunity, Keyframed, KillEverything, Misc,
        NormalRigidBody, Player, Player1ForceBody, RayDetector, Rigid, Sensor, Sphere, StaticBody, Terrain, Trigger,
    }

    /// <summary>
    /// Every added force acts for the next step only.
    /// </summary>
    public enum ForceTypes
    {
        Continous,
    }

    public enum JointTypes : byte
    {
        None, BallSocket, Hinge,
    }

    /// <summary>
    /// The owner of a body.
    /// </summary>
    public interface ParentInterface
    {
        ParentInterface PhysTopLevelParent { get; }
        void HitPhysicsBoundary();
    }

    /// <summary>
    /// The owner of a freeze-locked body, told when something strikes it. ClosingSpeed is the
    /// speed along the contact normal, negative on impact.
    /// </summary>
    public interface LockInterface
    {
        void LockCheck(Body OtherBody, float ClosingSpeed);
    }

    /// <summary>
    /// Receives the world's collision events directly, in place of the synchronization buffer,
    /// once registered with PhysicsWorld.SetCollisionInterface.
    /// </summary>
    public interface CollisionInterface
    {
        void OnCollisionBegin(float SecondsElapsed, Body Body1, Body Body2, ExtendableArray<ContactInfo> Info);
        void OnCollisionActive(float SecondsElapsed, Body Body1, Body Body2, ExtendableArray<ContactInfo> Info);
        void OnCollisionEnd(float SecondsElapsed, Body Body1, Body Body2);
    }

    /// <summary>
    /// One contact point in world space. Normal points toward the body the contact is read for:
    /// Body1 of the event, until SwitchBodies turns it toward Body2.
    /// </summary>
    public class ContactInfo
    {
        public Vector3Class Pos = Vector3Class.Create();
        public Vector3Class Normal = Vector3Class.Create();
        internal float Depth;

        public void SwitchBodies()
        {
            Normal.Negate();
        }
    }

    /// <summary>
    /// The body types a body collides with. Until Clear or Add is called it takes every type.
    /// </summary>
    public class CollidableTypes
    {
        private bool Restricted;
        private int Mask;

        public void Clear()
        {
            Restricted = true;
            Mask = 0;
        }

        public void Add(BodyTypes Type)
        {
            Add((int)Type);
        }

        public void Add(int Type)
        {
            Restricted = true;
            Mask |= 1 << Type;
        }

        internal void Write(System.IO.BinaryWriter bwriter)
        {
            bwriter.Write(Restricted);
            bwriter.Write(Mask);
        }

        internal void Read(System.IO.BinaryReader breader)
        {
            Restricted = breader.ReadBoolean();
            Mask = breader.ReadInt32();
        }

        internal bool Admits(int TypeMask)
        {
            return !Restricted || (Mask & TypeMask) != 0;
        }
    }

    /// <summary>
    /// What WorldRayCast hit.
    /// </summary>
    public class RaytracingInfoClass
    {
        public Body Body;
        public float Distance;
        public Vector3Class Position = Vector3Class.Create();
    }

    public static class CrazyMath
    {
        public static bool collideAABBs(Vector3Class MinA, Vector3Class MaxA, Vector3Class MinB, Vector3Class MaxB)
        {
            return MinA.X <= MaxB.X && MaxA.X >= MinB.X && MinA.Y <= MaxB.Y && MaxA.Y >= MinB.Y
                && MinA.Z <= MaxB.Z && MaxA.Z >= MinB.Z;
        }

        /// <summary>
        /// Distance along the ray to the box, 0 when it starts inside, float.MaxValue on a miss.
        /// </summary>
        internal static float RayBox(Vector3 Origin, Vector3 Direction, Vector3 Min, Vector3 Max)
        {
            Direction.Normalize();
            float? Distance = new Ray(Origin, Direction).Intersects(new BoundingBox(Min, Max));
            return Distance.HasValue ? Distance.Value : float.MaxValue;
        }

        /// <summary>
        /// The camera ray through a screen point in -1..1 device coordinates.
        /// </summary>
        internal static void ScreenRay(Vector2Class ScreenPos, RenderCameraManager Camera, out Vector3 Origin, out Vector3 Direction)
        {
            Matrix Inv = Camera.InvViewProjection.BaseMatrix;
            Vector4 Near = Vector4.Transform(new Vector4(ScreenPos.X, ScreenPos.Y, 0, 1), Inv);
            Vector4 Far = Vector4.Transform(new Vector4(ScreenPos.X, ScreenPos.Y, 1, 1), Inv);
            Origin = new Vector3(Near.X, Near.Y, Near.Z) / Near.W;
            Direction = Vector3.Normalize(new Vector3(Far.X, Far.Y, Far.Z) / Far.W - Origin);
        }
    }
}
