using Base3DWrappers;
using MadMan3DPhysics;
using MadMan3DPhysics.Primitives;
using Utilities;
using Xunit;

namespace ZombieFighter.Tests.Physics
{
    public class PhysicsWorldTests
    {
        /// <summary>
        /// Stands in for a body's parent and lock target. It records what struck a frozen body and
        /// at what closing speed, and counts boundary hits; PhysTopLevelParent returns itself.
        /// </summary>
        private class Owner : ParentInterface, LockInterface
        {
            public Body Striker;
            public float ClosingSpeed;
            public void LockCheck(Body OtherBody, float ClosingSpeed) { Striker = OtherBody; this.ClosingSpeed = ClosingSpeed; }
            public int BoundaryHits;
            public ParentInterface PhysTopLevelParent { get { return this; } }
            public void HitPhysicsBoundary() { BoundaryHits++; }
        }

        private static Body Ball(PhysicsWorld World, float Y, float Mass)
        {
            return Drop(World, Y, Mass, new Sphere_Geometry(MatrixClass.CreateFromIdentity(), Vector3Class.Create(), 0.5f));
        }

        private static Body Drop(PhysicsWorld World, float Y, float Mass, Primitive Shape)
        {
            // Each body gets its own Owner, so BoundaryHits counts one body's hits only.
            Body B = new Body(World, new Owner(), Shape, Mass);
            B.SetPosition(Vector3Class.Create(0, Y, 0));
            B.ReportCollisions = true;
            return B;
        }

        private static Body Ground(PhysicsWorld World)
        {
            // Mass 0 gives the static floor the tests drop bodies onto.
            return new Body(World, new Owner(), new Box_Geometry(MatrixClass.CreateFromIdentity(), Vector3Class.Create(), Vector3Class.Create(10, 1, 10)), 0);
        }

        /// <summary>
        /// Steps the world the way the scene does, draining the events before each step.
        /// </summary>
        private static ExtendableArray<SynchronizedCollisionInfo> Run(PhysicsWorld World, int Steps)
        {
            ExtendableArray<SynchronizedCollisionInfo> All = new ExtendableArray<SynchronizedCollisionInfo>();
            for (int i = 0; i < Steps; i++)
            {
                // Events are taken before each step. A Run's list therefore holds the events of
                // every step but its last, plus any left over from an earlier Run.
                ExtendableArray<SynchronizedCollisionInfo> Events = World.CollisionSynchronization.Refresh();
                for (int e = 0; e < Events.Count; e++) All.Add(Events[e]);
                World.Animate(1 / 60f);
            }
            return All;
        }

        private static float Y(Body B)
        {
            Vector3Class P = Vector3Class.Create();
            B.GetPosition(P);
            return P.Y;
        }

        [Fact]
        public void DroppedBodyRestsOnStaticBoxAndReportsBeginActiveEnd()
        {
            PhysicsWorld World = new PhysicsWorld();
            Body Floor = Ground(World);
            MatrixClass Turned = MatrixClass.CreateFromIdentity();
            // Turned half a radian about Y, which leaves its bottom face flat on the floor.
            Turned.SetAs_RotationY(0.5f);
            Body Falling = Drop(World, 3, 1, new Box_Geometry(Turned, Vector3Class.Create(), Vector3Class.Create(1, 1, 1)));

            ExtendableArray<SynchronizedCollisionInfo> Events = Run(World, 120);
            Assert.InRange(Y(Falling), 0.95f, 1.05f);
            Assert.Equal(SynchronizedCollisionStates.Begin, Events[0].State);
            // Still touching after two seconds, so the last event is Active, not End.
            Assert.Equal(SynchronizedCollisionStates.Active, Events[Events.Count - 1].State);
            ContactInfo Contact = Events[0].Info[0];
            // SwitchBodies flips the contact when Falling is not Body1, so the normal is read from
            // Falling's side and points up.
            if (Events[0].Body1 != Falling) Contact.SwitchBodies();
            Assert.True(Contact.Normal.Y > 0.99f);

            Falling.SetPosition(Vector3Class.Create(0, 5, 0));
            // The first step hands over the last Active event left from the previous Run; the
            // second hands over End, which carries no contact points.
            Events = Run(World, 2);
            Assert.Equal(SynchronizedCollisionStates.End, Events[Events.Count - 1].State);
            Assert.Equal(0, Events[Events.Count - 1].Info.Count);
        }

        [Fact]
        public void SensorReportsWithoutPushing()
        {
            PhysicsWorld World = new PhysicsWorld();
            Body Floor = Ground(World);
            // With both flags off the floor neither pushes nor is pushed, yet Begin is still
            // reported while the ball falls through.
            Floor.AffectOtherBodies = false;
            Floor.AffectedByOtherBodies = false;
            Body Falling = Ball(World, 1.2f, 1);

            ExtendableArray<SynchronizedCollisionInfo> Events = Run(World, 60);
            Assert.True(Y(Falling) < -1);
            Assert.Equal(SynchronizedCollisionStates.Begin, Events[0].State);
        }

        [Fact]
        public void BodiesWhoseTypesDoNotCollidePassThrough()
        {
            PhysicsWorld World = new PhysicsWorld();
            Body Floor = Ground(World);
            Floor.SetBodyType(BodyTypes.Terrain);
            // Each body lists only a type the other lacks, so no event is raised and the ball
            // falls through.
            Floor.CollidableBodyTypes.Clear();
            Floor.CollidableBodyTypes.Add(BodyTypes.Player);
            Body Falling = Ball(World, 1.2f, 1);
            Falling.SetBodyType(BodyTypes.Attack);
            Falling.CollidableBodyTypes.Clear();
            Falling.CollidableBodyTypes.Add(BodyTypes.Environment);

            Assert.Equal(0, Run(World, 60).Count);
            Assert.True(Y(Falling) < -1);
        }
    
        [Fact]
        public void BodyLeavingTheWorldBoxHitsTheBoundaryOnce()
        {
            PhysicsWorld World = new PhysicsWorld();
            // A 10-unit box about the origin. Over 120 steps the dropping ball leaves it, and the
            // test expects one HitPhysicsBoundary call, not one per step.
            World.WorldCenter = Vector3Class.Create();
            World.WorldDimensions = Vector3Class.Create(10, 10, 10);
            Body Falling = Ball(World, 0, 1);

            Run(World, 120);
            Assert.Equal(1, ((Owner)Falling.ParentObject).BoundaryHits);
        }

        [Fact]
        public void FreezeLockedBodyStaysAndTellsItsOwnerWhatStruckIt()
        {
            PhysicsWorld World = new PhysicsWorld();
            Body Locked = Ground(World);
            // Once given mass the floor could move, but FreezeLock holds it at Y 0. It reports the
            // striking body and its closing speed to Lock's LockCheck.
            Locked.SetMass(5);
            Owner Lock = new Owner();
            Locked.FreezeLock(Lock);
            Body Falling = Ball(World, 3, 1);

            Run(World, 120);
            Assert.Equal(0, Y(Locked));
            Assert.Same(Falling, Lock.Striker);
            Assert.True(Lock.ClosingSpeed < -5);
        }
    
        [Fact]
        public void BodyReadBackFromItsWrittenFormKeepsShapePoseAndFilters()
        {
            PhysicsWorld World = new PhysicsWorld();
            MatrixClass Turned = MatrixClass.CreateFromIdentity();
            Turned.SetAs_RotationY(0.5f);
            Body Written = new Body(World, null, new Cone_Geometry(Turned, Vector3Class.Create(0, 1, 0), 0.5f, 2), 3);
            Written.SetPosition(Vector3Class.Create(4, 5, 6));
            // Two body types: the read body must be Rigid and not None.
            Written.SetBodyType(BodyTypes.Terrain, BodyTypes.Rigid);
            Written.CollidableBodyTypes.Clear();
            Written.CollidableBodyTypes.Add(BodyTypes.Player);
            System.IO.MemoryStream Stream = new System.IO.MemoryStream();
            Written.Write(new System.IO.BinaryWriter(Stream));
            Stream.Position = 0;

            Body Read = new Body(World, null, new System.IO.BinaryReader(Stream), null);
            // The reader consumes exactly the bytes Write produced.
            Assert.Equal(Stream.Length, Stream.Position);
            Assert.Equal(3, Read.Mass);
            Assert.True(Read.IsBodyType(BodyTypes.Rigid) && !Read.IsBodyType(BodyTypes.None));
            Assert.Equal(PrimitiveTypes.Cone, Read.DebugPrimitives[0].Type);
            // Equal bounding boxes show that shape, pose and position came back.
            Assert.Equal(Written.AABB_min.BaseVector, Read.AABB_min.BaseVector);
            Assert.Equal(Written.AABB_max.BaseVector, Read.AABB_max.BaseVector);
        }
    }
}
