/*
 * Checks two parts of AnimationCollection against content held in memory by TestGame. First, loads
 * of one body name, or of a body inheriting that name, share one reference-counted collection
 * until flushing drops it. Second, a compressed clip written as a file is loaded on demand and
 * interpolates a bone's rotation and translation between its keys.
 */
using System;
using System.IO;
using Base3DWrappers;
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure;
using Utilities;
using Xunit;

namespace ZombieFighter.Tests.GameObjects
{
    public class AnimationTests
    {
        /// <summary>
        /// A collection whose default pose has one empty bone slot, as an animated body file holds it.
        /// </summary>
        static AnimationCollection Collection(TestGame Game, string BodyName)
        {
            // The fields follow the order the AnimationCollection reader takes. LoadCollection
            // then registers the result under BodyName, or returns the collection already
            // registered there, as the next test asserts.
            MemoryStream Stream = new MemoryStream();
            BinaryWriter Writer = new BinaryWriter(Stream);
            Writer.Write("rest"); Writer.Write(0f); Writer.Write(1); Writer.Write(false);
            SerialUtilities.Write(Writer, new int[] { 0 });
            Stream.Position = 0;
            return AnimationCollection.LoadCollection(new AnimationCollection(new BinaryReader(Stream)), new EntityNameStruct(BodyName), new EntityNameStruct(), Game.GameInstance, true);
        }

        [Fact]
        public void BodiesOfOneTypeShareACollectionUntilALevelNoLongerListsIt()
        {
            TestGame Game = new TestGame();
            AnimationCollection First = Collection(Game, "sharetest_a");
            Assert.Same(First, Collection(Game, "sharetest_a"));
            // A body that inherits another item's name uses that item's collection.
            Assert.Same(First, AnimationCollection.LoadCollection(First, new EntityNameStruct("sharetest_b"), new EntityNameStruct("sharetest_a"), Game.GameInstance, true));
            // Three references: the two loads of sharetest_a and the inheriting load of
            // sharetest_b.
            Assert.Equal(3, First.References);

            LoadedCollectionsInfo Listed = new LoadedCollectionsInfo();
            for (int i = 0; i < 3; i++)
                First.DecrReference();
            // Both flushes get empty lists. With no references left, the test expects the
            // collection to outlast the first flush and be gone after the second.
            AnimationCollection.Flush(Listed);
            Assert.Contains(First, AnimationCollection.LoadedCollections);
            AnimationCollection.Flush(new LoadedCollectionsInfo());
            Assert.DoesNotContain(First, AnimationCollection.LoadedCollections);
        }

        [Fact]
        public void CompressedClipPlaysTheBoneBetweenTwoKeys()
        {
            TestGame Game = new TestGame();
            AnimationCollection Bot = Collection(Game, "animtest_bot");
            EntityNameStruct WalkName = new EntityNameStruct("Walk", "bot");

            // Bone 0 turns a quarter round Y and moves to (4,2,0) between the keys at 0 s and 1 s.
            float S = (float)Math.Sqrt(0.5);
            CompressedBone Bone = new CompressedBone();
            Bone.Count = 2;
            Bone.Weight = 1;
            Bone._StartTimes = new float[] { 0, 1 };
            Bone._EndTimes = new float[] { 0, 1 };
            Bone._Data = new float[] { 1, 0, 0, 0, 0, 0, 0, S, 0, S, 0, 4, 2, 0 };
            // Bone 2 has one key, at (1,2,3) from 0.5 s.
            CompressedBone Late = new CompressedBone();
            Late.Count = 1;
            Late.Weight = 1;
            Late._StartTimes = new float[] { 0.5f };
            Late._EndTimes = new float[] { 0.5f };
            Late._Data = new float[] { 1, 0, 0, 0, 1, 2, 3 };
            MemoryStream Stream = new MemoryStream();
            BinaryWriter Writer = new BinaryWriter(Stream);
            // Clip header, then one presence flag per bone for three bones. Bone 1's false flag
            // leaves it null, which BoneIsNull(1) checks.
            Writer.Write("walk"); Writer.Write(1f); Writer.Write(3);
            Writer.Write(true); Bone.Write(Writer, false);
            Writer.Write(false);
            Writer.Write(true); Late.Write(Writer, false);
            // Stored under the file name the game derives for WalkName, so GetAnimation finds it
            // through TestGame.LoadContent.
            Game.Files[GameFileUtilities.GetItemFileName(WalkName, GameItemTypes.Animation, Game.GameInstance)] = Stream.ToArray();

            // A static switch; the finally block turns it off again so later tests see it off.
            GameAnimatedBody.UseCompressedBones = true;
            try
            {
                NeoAnimation Walk = Bot.GetAnimation(WalkName);
                Assert.Same(Walk, Bot.GetAnimation(new EntityNameStruct("walk", "bot")));
                Assert.True(Walk.BoneIsNull(1));

                QuaternionClass Rotation = new QuaternionClass();
                Vector3Class Translation = Vector3Class.Create();
                // Halfway between the keys, translation is (2,1,0). The rotation is half the
                // quarter turn, 45 degrees about Y, so W = cos(π/8) ≈ 0.924 and Y = sin(π/8) ≈
                // 0.383.
                Walk.GetBoneTransform(0, 0.5f, Rotation, Translation);
                Assert.Equal(2f, Translation.X, 4);
                Assert.Equal(1f, Translation.Y, 4);
                Assert.Equal(Math.Cos(Math.PI / 8), Rotation.W, 4);
                Assert.Equal(Math.Sin(Math.PI / 8), Rotation.Y, 4);

                // Before its first key a bone holds that key.
                Walk.GetBoneTransform(2, 0.25f, Rotation, Translation);
                Assert.Equal(3f, Translation.Z, 4);
            }
            finally
            {
                GameAnimatedBody.UseCompressedBones = false;
            }
        }
    }
}
