/*
 * Tests when a DestructablePhysicsObject breaks: one crate is built from the bytes a level holds
 * for it through BaseCollection.Create and then struck, either by a free ball whose impact is
 * checked against the crate's minimum impact or by a melee attack whose power is taken off the
 * crate's energy. Every case builds its own CollectionsGame, so the bodies of one case never meet
 * those of another in a shared physics world.
 */
using System.IO;
using Base3DWrappers;
using GameObjectCollections;
using GameObjectCollections.Attacks.Melee;
using GameObjectCollections.InteractiveObjects;
using GameObjects;
using GameObjects.Entity;
using MadMan3DPhysics;
using MadMan3DPhysics.Primitives;
using Utilities;
using Xunit;

namespace ZombieFighter.Tests.Collections
{
    public class DestructableTests
    {
        /// <summary>
        /// A crate of one piece at the origin, read from the bytes a level holds for it: the piece by
        /// reference, then the crate's settings: a minimum impact of 10 and the given energy.
        /// </summary>
        static DestructablePhysicsObject Crate(CollectionsGame Game, int Energy)
        {
            MemoryStream Stream = new MemoryStream();
            BinaryWriter Writer = new BinaryWriter(Stream);
            Writer.Write(false);
            Writer.Write(1);
            // RigidBodyFile stores the piece's file before the crate is read, so the loader finds
            // it when it follows this reference.
            Writer.Write((byte)1); Game.RigidBodyFile("crate_piece").Write(Writer); Writer.Write(""); Writer.Write((byte)GameItemTypes.RigidBody);
            SerialUtilities.Write(Writer, Vector3Class.Create()); SerialUtilities.Write(Writer, Vector3Class.Create());
            SerialUtilities.Write(Writer, new int[] { -1, -1, -1, -1, -1, -1, -1, -1 });
            SerialUtilities.Write(Writer, new int[] { 0 });
            Writer.Write(10f);
            SerialUtilities.Write(Writer, MatrixClass.CreateFromIdentity()); SerialUtilities.Write(Writer, MatrixClass.CreateFromIdentity());
            Writer.Write(Energy);
            for (int Sound = 0; Sound < 3; Sound++)
                new EntityNameStruct().Write(Writer);
            SerialUtilities.Write(Writer, MatrixClass.CreateFromIdentity());
            Writer.Write(1f); Writer.Write(1); Writer.Write(0f); Writer.Write(0f);
            Writer.Write(false); Writer.Write(false);
            SerialUtilities.Write(Writer, MatrixClass.CreateFromIdentity()); SerialUtilities.Write(Writer, Vector3Class.Create());
            Writer.Write(-1f);
            // The stream is rewound so Create reads from its first byte.
            Stream.Position = 0;
            return (DestructablePhysicsObject)BaseCollection.Create(Game.GameInstance, new BinaryReader(Stream), CollectionTypes.DestructablePhysicsObject, new EntityNameStruct("crate", "test"));
        }

        /// <summary>
        /// A ball of mass 3 thrown at the crate; the impact is speed times mass.
        /// </summary>
        static void Throw(CollectionsGame Game, float Speed)
        {
            Body Ball = new Body(Game.GameInstance.PhysicsWorld, null, new Sphere_Geometry(MatrixClass.CreateFromIdentity(), Vector3Class.Create(), 0.5f), 3);
            // With gravity off, the ball flies straight along -X; starting at x = 2 with the two
            // radii summing to 1, it has 1 unit to cover, which at speed 3 takes 20 of the 120
            // steps.
            Ball.SetGravityVector(Vector3Class.Create());
            Ball.SetPosition(Vector3Class.Create(2, 0, 0));
            Ball.SetVelocity(Vector3Class.Create(-Speed, 0, 0));
            // The 120 steps of 1/60 s give two seconds of simulation, enough time for the slowest
            // throw to arrive.
            for (int Step = 0; Step < 120; Step++)
                Game.GameInstance.PhysicsWorld.Animate(1 / 60f);
        }

        [Fact]
        public void CrateBreaksOnlyWhenStruckHarderThanItsMinimumImpact()
        {
            CollectionsGame Game = new CollectionsGame();
            DestructablePhysicsObject Soft = Crate(Game, 1);
            // Mass 3 at speed 3 gives an impact of 9, under the minimum of 10; speed 4 below gives
            // 12, which breaks the second crate.
            Throw(Game, 3);
            Assert.False(Soft.IsDestructed);

            // A fresh game, so the first crate and ball cannot touch the second throw.
            Game = new CollectionsGame();
            DestructablePhysicsObject Hard = Crate(Game, 1);
            Throw(Game, 4);
            Assert.True(Hard.IsDestructed);
        }

        [Fact]
        public void MeleeAttackTakesItsPowerOffTheCrateAndBreaksItAtZero()
        {
            CollectionsGame Game = new CollectionsGame();
            DestructablePhysicsObject Box = Crate(Game, 3);
            MeleeAttack Punch = new MeleeAttack(Game.GameInstance, new Sphere_Geometry(MatrixClass.CreateFromIdentity(), Vector3Class.Create(), 0.5f));
            Punch.PowerMultiplyer = 2;
            GameObject Fist = Punch.CollectionNodes[0];
            Fist.Enabled = true;

            // The game's frame: hand over last step's collisions, then step the physics.
            void Swing(float X)
            {
                Fist.SetPosition(Vector3Class.Create(X, 0, 0));
                // Three frames, so a contact found in one step is handed over by ReleaseCollisions
                // at the start of a later one.
                for (int Frame = 0; Frame < 3; Frame++)
                {
                    Game.GameInstance.Scene.ReleaseCollisions();
                    Game.GameInstance.PhysicsWorld.Animate(1 / 60f);
                }
            }
            Swing(0.5f);
            // A power multiplier of 2 takes the crate's energy from 3 to 1 after one blow.
            Assert.Equal(1, Box.Energy);
            Assert.False(Box.IsDestructed);
            // Moving the fist far off ends the contact, so the return to 0.5 is a new blow, which
            // would take the energy from 1 to -1.
            Swing(5);
            Swing(0.5f);
            Assert.True(Box.IsDestructed);
        }
    }
}
