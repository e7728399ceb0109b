/*
 * Loads animations from binary content and keeps them in two index-matched lists: each loaded
 * animation and the name it was requested under. AddAnimation waits for the global load lock to
 * clear, reads the animation file and appends to both lists together. GetAnimation looks an
 * animation up by name, and Clear disposes every loaded animation before emptying both lists.
 */
using System;
using System.IO;
using System.Threading;
using Base3DWrappers;
using MadMan3D.Definitions.MadShaders;
using Utilities;
namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure
{
    class ActiveAnimationArray
    {
        /// <summary>
        /// Entry a here always pairs with entry a in names, because AddAnimation appends to both
        /// and Clear empties both.
        /// </summary>
        ExtendableArray<NeoAnimation> stack;
        public ExtendableArray<EntityNameStruct> names = null;
        public ActiveAnimationArray()
        {
            stack = new ExtendableArray<NeoAnimation>(100);
            names = new ExtendableArray<EntityNameStruct>(100);
        }
        public NeoAnimation AddAnimation(GameInstance GameInstance, EntityNameStruct aniname)
        {
            // Loading happens before anything is appended, so if loading throws, neither list
            // changes.
            NeoAnimation tempAni = SubGetAnimation(GameInstance, aniname);
            stack.Add(tempAni);
            // A fresh EntityNameStruct is built from Name and SubPath, so the stored key is a
            // separate object from the caller's aniname.
            EntityNameStruct name = new EntityNameStruct(aniname.Name, aniname.SubPath);
            names.Add(name);
            return tempAni;
        }
        private NeoAnimation SubGetAnimation(GameInstance GameInstance, EntityNameStruct aniname)
        {
            TimeProbe.start("AniLoad_Outer");
            // If GlobalLoadLockSleepDuration is zero or negative, this loop spins without sleeping
            // until the lock clears.
            while (GlobalTempValues.GlobalLoadLock)
            {
                if (GlobalTempValues.GlobalLoadLockSleepDuration > 0)
                {
                    Thread.Sleep(GlobalTempValues.GlobalLoadLockSleepDuration);
                }
            }
            TimeProbe.start("AniLoad");
            String AnimationFileName = GameFileUtilities.GetItemFileName(aniname, GameItemTypes.Animation, GameInstance);
            if (GameAnimatedBody.UseCompressedBones)
            {
                // Compressed-bone animations on a big-endian machine load from the file name with
                // the _SwitchEndian suffix instead of the plain name.
                if (!BitConverter.IsLittleEndian)
                {
                    AnimationFileName += "_SwitchEndian";
                }
            }

            BinaryReader reader = GameInstance.BinaryContentLoader.LoadContent(AnimationFileName);
            NeoAnimation tempAni = new NeoAnimation(reader, GameAnimatedBody.UseCompressedBones);
            // The reader is closed straight after NeoAnimation is built, so the constructor must
            // read everything it needs from it.
            reader.Close();
            TimeProbe.end("AniLoad", false);
            TimeProbe.end("AniLoad_Outer", false);
            return tempAni;
        }
        public NeoAnimation GetAnimation(EntityNameStruct aniname)
        {
            // Linear search with the first match winning, so if the same name was added twice,
            // only the earlier animation is ever returned; an unknown name returns null.
            for (Int32 a = 0; a < stack.Count; a++)
            {
                if (names[a] == aniname)
                {
                    return stack[a];
                }
            }
            return null;
        }
        public void Clear()
        {
            for (int a = 0; a < stack.Count; a++)
            {
                // Each animation is disposed before the arrays are cleared, because after
                // ClearAndNull this array no longer holds references to dispose.
                stack[a].Dispose();
            }
            stack.ClearAndNull((NeoAnimation)null);
            names.ClearAndNull((EntityNameStruct)null);
        }
    }
}
