using System;
using System.Collections.Generic;
using System.IO;
using Utilities;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure
{
    /// <summary>
    /// The animations of one animated body type: its default pose, the bones the controller
    /// updates, and the clips loaded by name. Bodies of the same type share one loaded collection,
    /// counted by References.
    /// </summary>
    public class AnimationCollection
    {
        public static List<AnimationCollection> LoadedCollections = new List<AnimationCollection>();

        public EntityNameStruct AnimatedBodyName { get; set; }
        public Int32 References;
        public NeoAnimation DefaultAnimation { get; set; }
        public Int32[] AnimatedBones;
        internal ActiveAnimationArray ani_stack = new ActiveAnimationArray();
        private GameInstance GameInstance;

        /// <summary>
        /// The default animation (uncompressed), then the animated bone indices; Write mirrors it.
        /// </summary>
        public AnimationCollection(BinaryReader breader)
        {
            DefaultAnimation = new NeoAnimation(breader, false);
            AnimatedBones = SerialUtilities.ReadIntArray(breader);
        }

        public void Write(BinaryWriter bwriter)
        {
            DefaultAnimation.Write(bwriter);
            SerialUtilities.Write(bwriter, AnimatedBones);
        }

        /// <summary>
        /// A body with an inherited name shares the collection of that name. An already loaded
        /// collection is returned in place of Source.
        /// </summary>
        public static AnimationCollection LoadCollection(AnimationCollection Source, EntityNameStruct BodyName, EntityNameStruct InheritedName, GameInstance GameInstance, Boolean IncrRef)
        {
            EntityNameStruct Name = String.IsNullOrEmpty(InheritedName.Name) ? BodyName : InheritedName;
            lock (LoadedCollections)
            {
                AnimationCollection Result = null;
                for (Int32 i = 0; i < LoadedCollections.Count; i++)
                {
                    if (LoadedCollections[i].AnimatedBodyName == Name)
                    {
                        Result = LoadedCollections[i];
                        break;
                    }
                }
                if (Result == null)
                {
                    Result = Source;
                    Result.AnimatedBodyName = new EntityNameStruct(Name.Name, Name.SubPath);
                    Result.GameInstance = GameInstance;
                    LoadedCollections.Add(Result);
                }
                if (IncrRef)
                {
                    Result.References++;
                }
                return Result;
            }
        }

        /// <summary>
        /// Drops the collections that no body holds and the next level does not list.
        /// </summary>
        public static void Flush(LoadedCollectionsInfo Keep)
        {
            lock (LoadedCollections)
            {
                for (Int32 i = LoadedCollections.Count - 1; i >= 0; i--)
                {
                    if (LoadedCollections[i].References <= 0 && !Keep.Contains(LoadedCollections[i]))
                    {
                        LoadedCollections[i].ClearAnimationCache();
                        LoadedCollections.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// A clip not yet in the cache is loaded from its item file.
        /// </summary>
        public NeoAnimation GetAnimation(EntityNameStruct AnimationName)
        {
            lock (ani_stack)
            {
                NeoAnimation Result = ani_stack.GetAnimation(AnimationName);
                if (Result == null)
                {
                    Result = ani_stack.AddAnimation(GameInstance, AnimationName);
                }
                return Result;
            }
        }

        public void ClearAnimationCache()
        {
            lock (ani_stack)
            {
                ani_stack.Clear();
            }
        }

        public void DecrReference()
        {
            References--;
        }
    }
}
