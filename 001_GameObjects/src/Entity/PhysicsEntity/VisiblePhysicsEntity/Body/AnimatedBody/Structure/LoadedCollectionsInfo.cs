/*
 * Captures which animation collections are loaded, and which animations each holds, so the set can
 * be saved and loaded again. The parameterless constructor snapshots every static loaded
 * collection that still has references, together with the names on its animation stack. Write and
 * the BinaryReader constructor store and restore that snapshot in matching order.
 * PreLoadCollections reloads each collection and requests each recorded animation. GetPreLoadCount
 * returns how many requests that will be, which is the total the Counter reaches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure
{
    public class LoadedCollectionsInfo
    {
        public AnimationCollection[] LoadedCollections;
        public EntityNameStruct[][] LoadedAnis;
        public LoadedCollectionsInfo()
        {
            List<AnimationCollection> RealValues = new List<AnimationCollection>();
            for (Int32 iter = 0; iter < AnimationCollection.LoadedCollections.Count; iter++)
            {
                // Collections with zero references are left out, so the snapshot holds only
                // collections still in use.
                if (AnimationCollection.LoadedCollections[iter].References > 0)
                {
                    RealValues.Add(AnimationCollection.LoadedCollections[iter]);
                }
            }

            LoadedCollections = RealValues.ToArray();
            LoadedAnis = new EntityNameStruct[LoadedCollections.Length][];
            for (Int32 i = 0; i < LoadedCollections.Length; i++)
            {
                // LoadedAnis[i] belongs to LoadedCollections[i]; every method here relies on that
                // shared index.
                LoadedAnis[i] = LoadedCollections[i].ani_stack.names.ToArray();
            }

        }

        public void Write(BinaryWriter bwriter)
        {
            bwriter.Write(LoadedCollections.Length);
            for (Int32 i = 0; i < LoadedCollections.Length; i++)
            {
                LoadedCollections[i].Write(bwriter);
                // AnimatedBodyName is written after the collection's own data, and the reader
                // assigns it after constructing the collection, so the two orders must match.
                LoadedCollections[i].AnimatedBodyName.Write(bwriter);
                bwriter.Write(LoadedAnis[i].Length);
                for (Int32 t = 0; t < LoadedAnis[i].Length; t++)
                {
                    LoadedAnis[i][t].Write(bwriter);
                }
            }
        }

        public LoadedCollectionsInfo(BinaryReader breader)
        {
            LoadedCollections = new AnimationCollection[breader.ReadInt32()];
            LoadedAnis = new EntityNameStruct[LoadedCollections.Length][];
            for (Int32 i = 0; i < LoadedCollections.Length; i++)
            {
                LoadedCollections[i] = new AnimationCollection(breader);
                LoadedCollections[i].AnimatedBodyName = new EntityNameStruct(breader);
                LoadedAnis[i] = new EntityNameStruct[breader.ReadInt32()];
                for (Int32 t = 0; t < LoadedAnis[i].Length; t++)
                {
                    LoadedAnis[i][t] = new EntityNameStruct(breader);
                }
            }
        }

        public Int32 GetPreLoadCount()
        {
            Int32 PreLoadCount = 0;
            for (Int32 i = 0; i < LoadedCollections.Length; i++)
            {
                // Example: two collections with 3 and 5 animation names give 8, which is how many
                // times PreLoadCollections increments Counter.
                PreLoadCount += LoadedAnis[i].Length;
            }
            return PreLoadCount;
        }

        public void PreLoadCollections(GameInstance GameInstance, Boolean IncrRef, ref Int32 Counter)
        {
            for (Int32 i = 0; i < LoadedCollections.Length; i++)
            {
                AnimationCollection CurrentAniCol = AnimationCollection.LoadCollection(LoadedCollections[i], LoadedCollections[i].AnimatedBodyName, new EntityNameStruct(), GameInstance, IncrRef);
                for (Int32 t = 0; t < LoadedAnis[i].Length; t++)
                {
                    Counter++;
                    // Set before GetAnimation, so CurrentLoadingObject names the animation while
                    // that call runs.
                    GameInstance.CurrentLoadingObject = "Animation " + LoadedAnis[i][t].Name;
                    CurrentAniCol.GetAnimation(LoadedAnis[i][t]);
                }
            }
        }

        public Boolean Contains(AnimationCollection AC)
        {
            for (Int32 i = 0; i < LoadedCollections.Length; i++)
            {
                // Matches by AnimatedBodyName alone, which EntityNameStruct compares by its
                // lower-cased Name.
                if (LoadedCollections[i].AnimatedBodyName == AC.AnimatedBodyName)
                    return true;
            }
            return false;
        }
    }
}
