/*
 * Runs the simulation one step at a time. Animate moves each enabled body and flags any that leave
 * the world box, then sorts the solid bodies along X to find overlapping bounds. For each pair
 * that passes the filters it gathers contacts, pushes the two bodies apart and records an event.
 * Known pairs live in a dictionary keyed by the two body ids and are stamped with the step number;
 * a pair left unstamped in a step produces End and is dropped. The step's events are then either
 * buffered in the CollisionSynchronizer, to be drained with Refresh, or handed straight to a
 * registered CollisionInterface.
 */
using System.Collections.Generic;
using Base3DWrappers;
using MadMan3D.Definitions;
using MadMan3D.Definitions.MadCamera;
using Microsoft.Xna.Framework;
using Utilities;

namespace MadMan3DPhysics
{
    public enum SynchronizedCollisionStates
    {
        Begin,
        Active,
        End,
    }

    /// <summary>
    /// One collision event of a body pair. The contacts' normals point toward Body1; End events
    /// carry none.
    /// </summary>
    public class SynchronizedCollisionInfo
    {
        public Body Body1;
        public Body Body2;
        /// <summary>
        /// Report replaces this array when it has contacts; End events keep this empty default.
        /// </summary>
        public ExtendableArray<ContactInfo> Info = new ExtendableArray<ContactInfo>();
        public SynchronizedCollisionStates State;
    }

    /// <summary>
    /// Buffers the events of each step until the game thread drains them.
    /// </summary>
    public class CollisionSynchronizer
    {
        private ExtendableArray<SynchronizedCollisionInfo> Buffer = new ExtendableArray<SynchronizedCollisionInfo>();

        internal void Add(SynchronizedCollisionInfo Event)
        {
            // Animate adds events while the game thread calls Refresh, so both lock the same
            // object.
            lock (this)
            {
                Buffer.Add(Event);
            }
        }

        /// <summary>
        /// Returns the events gathered since the last call and starts a new buffer.
        /// </summary>
        public ExtendableArray<SynchronizedCollisionInfo> Refresh()
        {
            lock (this)
            {
                // The old array is handed over whole and new events go into a fresh one, so the
                // caller can read the result without holding the lock.
                ExtendableArray<SynchronizedCollisionInfo> Ret = Buffer;
                Buffer = new ExtendableArray<SynchronizedCollisionInfo>();
                return Ret;
            }
        }
    }

    /// <summary>
    /// The bodies and their collisions. Each Animate step moves the bodies, finds the overlapping
    /// pairs, pushes apart those that push each other and reports Begin, Active and End per pair
    /// for pairs where either body reports collisions. A pair is tested when one of its bodies
    /// moves or always checks, and either body's CollidableBodyTypes takes a type of the other.
    /// Body1 of a pair is the body made first.
    /// </summary>
    public class PhysicsWorld
    {
        private class Pair
        {
            public Body Body1, Body2;
            /// <summary>
            /// StepCount of the last step in which the pair had contacts; a lower value at the end
            /// of a step means the contact is over.
            /// </summary>
            public int Step;
        }

        private readonly List<Body> Bodies = new List<Body>();
        /// <summary>
        /// Keyed by the lower body Id in the high 32 bits and the higher Id in the low 32 bits, as
        /// built in Collide.
        /// </summary>
        private readonly Dictionary<long, Pair> Pairs = new Dictionary<long, Pair>();
        /// <summary>
        /// Filled by Report during a step and emptied when Animate dispatches the step's events.
        /// </summary>
        private readonly List<SynchronizedCollisionInfo> Events = new List<SynchronizedCollisionInfo>();
        private readonly CollisionSynchronizer Synchronizer = new CollisionSynchronizer();
        private CollisionInterface Callback;
        /// <summary>
        /// Raised at the start of each Animate, so the first step is 1; a new Pair is stamped
        /// before any comparison, so the default 0 is never read.
        /// </summary>
        private int StepCount;
        private Vector3 Center;
        /// <summary>
        /// With these default dimensions no finite offset counts as outside, so HitPhysicsBoundary
        /// stays silent until WorldDimensions is set.
        /// </summary>
        private Vector3 Dimensions = new Vector3(float.MaxValue);
        /// <summary>
        /// Mesh name mapped to the handle returned by LoadMesh, so each name is loaded only once.
        /// </summary>
        private readonly Dictionary<string, int> Meshes = new Dictionary<string, int>();
        /// <summary>
        /// The controller from the most recent PreLoadMesh call; ClearUnusedMeshes frees every mesh
        /// through it.
        /// </summary>
        private RenderControllerInterface MeshController;

        public PhysicsWorld()
        {
        }

        public Vector3Class WorldCenter { set { Center = value.BaseVector; } }

        /// <summary>
        /// Half the world box's size: bodies beyond WorldCenter plus or minus this hit the boundary.
        /// </summary>
        public Vector3Class WorldDimensions { set { Dimensions = value.BaseVector; } }

        /// <summary>
        /// The event buffer; null while a CollisionInterface takes the events instead.
        /// </summary>
        public CollisionSynchronizer CollisionSynchronization
        {
            get { return Callback == null ? Synchronizer : null; }
        }

        /// <summary>
        /// Hands every later event straight to Receiver at the end of each step.
        /// </summary>
        public void SetCollisionInterface(CollisionInterface Receiver)
        {
            Callback = Receiver;
        }

        /// <summary>
        /// There is no duplicate check, so a body added twice appears twice in the list.
        /// </summary>
        internal void Add(Body Body)
        {
            Bodies.Add(Body);
        }

        internal void Remove(Body Body)
        {
            // Pairs that include the removed body stay in Pairs until the next Animate, where they
            // go unstamped and report End.
            Bodies.Remove(Body);
        }

        /// <summary>
        /// Forgets every pair and drops the disposed bodies.
        /// </summary>
        public void Clear()
        {
            Bodies.RemoveAll(B => B.Disposed);
            // Forgotten pairs report no End, so the next contact between the same two bodies is
            // reported as Begin.
            Pairs.Clear();
            Events.Clear();
        }

        public void PreLoadMesh(string MeshName, RenderControllerInterface RenderController)
        {
            MeshController = RenderController;
            if (!Meshes.ContainsKey(MeshName))
            {
                string Name = MeshName;
                // LoadMesh takes the name by ref, so it gets a copy and any change it makes cannot
                // alter the dictionary key.
                Meshes[MeshName] = RenderController.LoadMesh(ref Name);
            }
        }

        public void ClearUnusedMeshes(string[] KeepNames)
        {
            // Iterates over a copy of the keys, because removing entries while enumerating the
            // dictionary itself would throw.
            foreach (string Name in new List<string>(Meshes.Keys))
            {
                if (System.Array.IndexOf(KeepNames, Name) < 0)
                {
                    MeshController.FreeMesh(Meshes[Name]);
                    Meshes.Remove(Name);
                }
            }
        }

        /// <summary>
        /// The nearest ray-cast-enabled body under a screen point in -1..1 device coordinates, or
        /// null.
        /// </summary>
        public RaytracingInfoClass WorldRayCast(Vector2Class ScreenPos, RenderCameraManager Camera)
        {
            Vector3 Origin, Direction;
            CrazyMath.ScreenRay(ScreenPos, Camera, out Origin, out Direction);
            RaytracingInfoClass Ret = null;
            foreach (Body B in Bodies)
            {
                if (!B.Enabled || !B.RayCastEnabled) continue;
                foreach (Primitives.Primitive P in B.ActivePrimitives)
                {
                    float Distance = P.RayDistance(Origin, Direction);
                    // A strict less-than keeps the first hit found on a tie. Example: primitives
                    // at 5 and then 3 give a result at 3.
                    if (Distance < float.MaxValue && (Ret == null || Distance < Ret.Distance))
                    {
                        Ret = new RaytracingInfoClass();
                        Ret.Body = B;
                        Ret.Distance = Distance;
                        Ret.Position.BaseVector = Origin + Direction * Distance;
                    }
                }
            }
            return Ret;
        }

        public void Animate(float SecondsElapsed)
        {
            // Raised first so that the pairs stamped in this step match StepCount and only the
            // pairs left out compare as ended.
            StepCount++;
            // A snapshot, so HitPhysicsBoundary may add or remove bodies without disturbing this
            // loop.
            Body[] Live = Bodies.FindAll(B => B.Enabled).ToArray();
            foreach (Body B in Live)
            {
                B.Step(SecondsElapsed);
                Vector3 Offset = B.Pos - Center;
                // Tested per axis against half sizes. Example: with Center at (0,0,0) and
                // Dimensions (10,10,10), a body at (11,0,0) is outside.
                bool Outside = System.Math.Abs(Offset.X) > Dimensions.X || System.Math.Abs(Offset.Y) > Dimensions.Y
                    || System.Math.Abs(Offset.Z) > Dimensions.Z;
                // Fires only on the step a body crosses from inside to outside; OutsideWorld keeps
                // the previous step's answer.
                if (Outside && !B.OutsideWorld && B.ParentObject != null)
                {
                    B.ParentObject.HitPhysicsBoundary();
                }
                B.OutsideWorld = Outside;
            }

            // Sweep along X over the bodies that have a collision volume.
            List<Body> Solid = new List<Body>();
            foreach (Body B in Live)
            {
                // Enabled and Disposed are checked again because the boundary callbacks above may
                // have changed them.
                if (B.Enabled && !B.Disposed && !B.EmptyOverride && B.ActivePrimitives.Count > 0) Solid.Add(B);
            }
            Solid.Sort((A, B) => A.AABB_min.X.CompareTo(B.AABB_min.X));
            for (int i = 0; i < Solid.Count; i++)
            {
                // Because the list is sorted by min X, the first body starting beyond body i's max
                // X ends the scan for i. Example: if i spans 0..2, bodies starting at 1.5 are
                // tested and the scan stops at one starting at 3.
                for (int j = i + 1; j < Solid.Count && Solid[j].AABB_min.X <= Solid[i].AABB_max.X; j++)
                {
                    // Ordering by Id makes the pair key and Body1 the same whatever order the
                    // sweep finds the two bodies in.
                    Body A = Solid[i].Id < Solid[j].Id ? Solid[i] : Solid[j];
                    Body B = A == Solid[i] ? Solid[j] : Solid[i];
                    if (CrazyMath.collideAABBs(A.AABB_min, A.AABB_max, B.AABB_min, B.AABB_max) && ShouldTest(A, B))
                    {
                        Collide(A, B);
                    }
                }
            }

            List<long> Ended = new List<long>();
            // Ended keys are collected first because removing from the dictionary during this loop
            // would throw.
            foreach (KeyValuePair<long, Pair> P in Pairs)
            {
                if (P.Value.Step != StepCount)
                {
                    Ended.Add(P.Key);
                    Report(P.Value.Body1, P.Value.Body2, SynchronizedCollisionStates.End, null);
                }
            }
            foreach (long Key in Ended)
            {
                Pairs.Remove(Key);
            }

            // The list is emptied before dispatch so that each event is delivered only once.
            SynchronizedCollisionInfo[] Batch = Events.ToArray();
            Events.Clear();
            foreach (SynchronizedCollisionInfo Event in Batch)
            {
                // Buffered events are passed on even when a body is disposed; only the direct
                // receiver path skips those.
                if (Callback == null)
                {
                    Synchronizer.Add(Event);
                }
                else if (!Event.Body1.Disposed && !Event.Body2.Disposed)
                {
                    switch (Event.State)
                    {
                        case SynchronizedCollisionStates.Begin: Callback.OnCollisionBegin(SecondsElapsed, Event.Body1, Event.Body2, Event.Info); break;
                        case SynchronizedCollisionStates.Active: Callback.OnCollisionActive(SecondsElapsed, Event.Body1, Event.Body2, Event.Info); break;
                        default: Callback.OnCollisionEnd(SecondsElapsed, Event.Body1, Event.Body2); break;
                    }
                }
            }
        }

        private static bool ShouldTest(Body A, Body B)
        {
            // Two bodies at rest are not tested, so a pair that comes to rest goes unstamped and
            // reports End even while it still overlaps.
            if (!A.Moving && !B.Moving && !A.AlwaysCheckForCollisions && !B.AlwaysCheckForCollisions) return false;
            // One body accepting the other's type is enough; a CollidableTypes that was never
            // restricted accepts every type.
            if (!A.CollidableBodyTypes.Admits(B.TypeMask) && !B.CollidableBodyTypes.Admits(A.TypeMask)) return false;
            // The shared-parent exclusion applies only when either body asks for it and both have
            // a parent.
            if ((A.DontCollideWithSameTopLevelParent || B.DontCollideWithSameTopLevelParent)
                && A.ParentObject != null && B.ParentObject != null
                && A.ParentObject.PhysTopLevelParent == B.ParentObject.PhysTopLevelParent) return false;
            return true;
        }

        private void Collide(Body A, Body B)
        {
            ExtendableArray<ContactInfo> Info = new ExtendableArray<ContactInfo>();
            ContactInfo Deepest = null;
            // Every shape of A is tested against every shape of B; all contacts are reported, but
            // only the deepest one drives the response.
            foreach (Shape SA in ShapesOf(A))
            {
                foreach (Shape SB in ShapesOf(B))
                {
                    Vector3 Pos, Normal;
                    float Depth;
                    if (Collision.Test(SA, SB, out Pos, out Normal, out Depth))
                    {
                        ContactInfo Contact = new ContactInfo();
                        Contact.Pos.BaseVector = Pos;
                        Contact.Normal.BaseVector = Normal;
                        Contact.Depth = Depth;
                        Info.Add(Contact);
                        if (Deepest == null || Depth > Deepest.Depth) Deepest = Contact;
                    }
                }
            }
            // With no contact the pair is not stamped, so an existing pair reports End at the end
            // of this step.
            if (Deepest == null) return;

            // The uint cast stops a negative B.Id from filling the high half. Example: Ids 1 and 2
            // give 0x0000000100000002.
            long Key = ((long)A.Id << 32) | (uint)B.Id;
            Pair P;
            bool Begin = !Pairs.TryGetValue(Key, out P);
            if (Begin)
            {
                P = new Pair();
                P.Body1 = A;
                P.Body2 = B;
                Pairs[Key] = P;
            }
            P.Step = StepCount;

            Vector3 N = Deepest.Normal.BaseVector;
            // The normal points toward A, so an approach gives a negative value. Example: A moving
            // at (-2,0,0) toward a still B with N = (1,0,0) gives -2.
            float Closing = Vector3.Dot(A.MovingVelocity - B.MovingVelocity, N);
            if (Begin)
            {
                // Lock owners are told only on Begin, and both receive the same closing speed.
                if (A.LockOwner != null) A.LockOwner.LockCheck(B, Closing);
                if (B.LockOwner != null) B.LockOwner.LockCheck(A, Closing);
            }
            Push(A, B, N, Deepest.Depth, Closing);
            Report(A, B, Begin ? SynchronizedCollisionStates.Begin : SynchronizedCollisionStates.Active, Info);
        }

        private static IEnumerable<Shape> ShapesOf(Body B)
        {
            // One shape built from the body's world-aligned bounds replaces all of its primitives.
            if (B.CollideOOBBOnly)
            {
                yield return Shape.OfBounds(B.AABB_min.BaseVector, B.AABB_max.BaseVector);
                yield break;
            }
            foreach (Primitives.Primitive P in B.ActivePrimitives)
            {
                yield return Shape.Of(P);
            }
        }

        /// <summary>
        /// Moves the bodies that give way out of each other, shared by inverse mass, and stops
        /// their approach along the normal, bouncing by the larger elasticity.
        /// </summary>
        private static void Push(Body A, Body B, Vector3 Normal, float Depth, float Closing)
        {
            // A body takes no share if it is fixed, ignores others, or the other body affects
            // nothing; this becomes infinite when Mass is zero.
            float InvA = A.Moving && A.AffectedByOtherBodies && B.AffectOtherBodies ? 1 / A.Mass : 0;
            float InvB = B.Moving && B.AffectedByOtherBodies && A.AffectOtherBodies ? 1 / B.Mass : 0;
            float Total = InvA + InvB;
            if (Total <= 0) return;
            // Example: both masses 1, elasticity 0.5, Closing -2: Impulse = 1.5 x 2 / 2 = 1.5, so
            // the relative normal speed goes from -2 to +1. If B is fixed, A moves the full Depth.
            float Impulse = Closing < 0 ? -(1 + System.Math.Max(A.Elasticity, B.Elasticity)) * Closing / Total : 0;
            A.Pos += Normal * (Depth * InvA / Total);
            A.Vel += Normal * (Impulse * InvA);
            B.Pos -= Normal * (Depth * InvB / Total);
            B.Vel -= Normal * (Impulse * InvB);
            // Bounds are rebuilt right away because later pairs in the same sweep read them.
            A.GenerateAABB();
            B.GenerateAABB();
        }

        private void Report(Body A, Body B, SynchronizedCollisionStates State, ExtendableArray<ContactInfo> Info)
        {
            // End events pass the same filter as Begin, so a pair reports nothing if a parent was
            // cleared in the meantime.
            if ((A.ReportCollisions || B.ReportCollisions) && A.ParentObject != null && B.ParentObject != null)
            {
                SynchronizedCollisionInfo Event = new SynchronizedCollisionInfo();
                Event.Body1 = A;
                Event.Body2 = B;
                Event.State = State;
                if (Info != null) Event.Info = Info;
                Events.Add(Event);
            }
        }
    }
}
