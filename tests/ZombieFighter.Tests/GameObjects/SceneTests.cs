/*
 * Adds four sphere probes to TestGame's scene and runs three frames of collision hand-over,
 * physics step and scene step. It then checks which probes the scene animated and what each
 * overlapping pair received on collision begin.
 */
using Base3DWrappers;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;
using MadMan3DPhysics;
using MadMan3DPhysics.Primitives;
using Utilities;
using Xunit;

namespace ZombieFighter.Tests.GameObjects
{
    public class SceneTests
    {
        /// <summary>
        /// Counts its Animate calls and keeps the arguments of the last OnCollisionBegin.
        /// </summary>
        class Probe : GameEmptyPhysicsVolume
        {
            public int Steps;
            public Body HitBody;
            public GameObject HitObject;

            public Probe(TestGame Game, float X, float Z)
                : base(Game.GameInstance, new Body(Game.GameInstance.PhysicsWorld, null, new Sphere_Geometry(MatrixClass.CreateFromIdentity(), Vector3Class.Create(), 0.5f), 1))
            {
                PhysicsBody.ReportCollisions = true;
                PhysicsBody.SetPosition(Vector3Class.Create(X, 0, Z));
            }

            public override void Animate(float SecondsElapsed)
            {
                Steps++;
                base.Animate(SecondsElapsed);
            }

            public override void OnCollisionBegin(Body HitBody, GameObject GameObject, ExtendableArray<ContactInfo> Info)
            {
                this.HitBody = HitBody;
                HitObject = GameObject;
            }
        }

        [Fact]
        public void SceneStepsItsObjectsAndHandsEachTheOtherOnCollision()
        {
            TestGame Game = new TestGame();
            SceneBase Scene = Game.GameInstance.Scene;
            Probe A = new Probe(Game, 0, 5);
            // The radii are 0.5, so centres 0.6 apart overlap by 0.4 and A and B collide; Far sits
            // well clear of both.
            Probe B = new Probe(Game, 0.6f, 5);
            Probe Far = new Probe(Game, 10, 20);
            // Behind the camera, which TestGame places at the origin looking down +Z; the asserts
            // expect it never to be stepped.
            Probe Behind = new Probe(Game, 0, -5);
            Scene.AddNode(A);
            Scene.AddNode(B);
            Scene.AddNode(Far);
            Scene.AddNode(Behind);

            // The game's frame: hand over last step's collisions, step the physics, then the scene.
            for (int Frame = 0; Frame < 3; Frame++)
            {
                Scene.ReleaseCollisions();
                Game.GameInstance.PhysicsWorld.Animate(1 / 60f);
                Scene.Animate(1 / 60f);
            }

            // Objects join the stepped list once the scene has found them in view.
            Assert.Equal(2, A.Steps);
            // Three frames but two steps, for in-view probes both near and far.
            Assert.Equal(2, Far.Steps);
            Assert.Equal(0, Behind.Steps);
            Assert.Same(B, A.HitObject);
            // HitBody is the receiving probe's own body, while HitObject is the other probe.
            Assert.Same(A.PhysicsBody, A.HitBody);
            Assert.Same(A, B.HitObject);
            Assert.Same(B.PhysicsBody, B.HitBody);
            Assert.Null(Far.HitObject);
        }
    }
}
