/*
 * Holds a level summary: names of meshes, textures, physics meshes and sounds, effect ids, world
 * bounds, several object counts, and the loaded collection info. Write and the streaming
 * constructor use the same field order, so any new field must be added at the same position in
 * both.
 */
using System;
using System.IO;

using MadMan3D.Definitions.MadShaders;

using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;

using GameObjects;

using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure;

using Base3DWrappers;

using Utilities;


namespace GameObjectCollections.Level
{
    public class GameLevelStats
    {
        public string[] MeshNames;
        public string[] TextureNames;
        public string[] FurTextureNames;
        public string[] CubeTextureNames;
        public int[] Effects;
        public string[] PhysicsMeshNames;
        public string[] SoundNames;

        public int PhysBodyCount;
        public int LoadedItemCount;
        public int ReusableParticleCount;
        public int AnimatedBodyControllerCount;
        public int SceneNodeCount;
        public int ParticleMachineCount;
        public int ParticleMachineWorldCount;

        public Vector3Class VisibleWorldAABBMin;
        public Vector3Class VisibleWorldAABBMax;
        
        public Vector3Class PhysicsWorldCenter;
        public Vector3Class PhysicsWorldDimensions;

        public LoadedCollectionsInfo LoadedCollectionsInfo;
        
        public GameLevelStats() { }

        public void Write(BinaryWriter bwriter)
        {
            SerialUtilities.Write(bwriter, MeshNames);
            SerialUtilities.Write(bwriter, TextureNames);
            SerialUtilities.Write(bwriter, FurTextureNames);
            SerialUtilities.Write(bwriter, CubeTextureNames);
            SerialUtilities.Write(bwriter, Effects);
            SerialUtilities.Write(bwriter, PhysicsMeshNames);
            // Cuts each sound path so it starts at its Sound folder. Example:
            // "C:\Game\Sound\hit.wav" becomes "Sound\hit.wav". A path without "\Sound\" gives
            // IndexOf -1, so Substring(0) keeps it whole. The array is changed in place, so the
            // object keeps the shortened names after writing, and a second write leaves them
            // unchanged.
            for (int w = 0; w < SoundNames.Length; w++)
                SoundNames[w] = SoundNames[w].Substring(SoundNames[w].IndexOf(@"\Sound\") + 1);
            SerialUtilities.Write(bwriter, SoundNames);

            // Max is written before min, and the constructor reads them in the same order.
            SerialUtilities.Write(bwriter, VisibleWorldAABBMax);
            SerialUtilities.Write(bwriter, VisibleWorldAABBMin);

            SerialUtilities.Write(bwriter, PhysicsWorldCenter);
            SerialUtilities.Write(bwriter, PhysicsWorldDimensions);
            
            // The counts are written as seven consecutive Int32 values in a fixed order, which the
            // constructor reads back one by one.
            bwriter.Write(PhysBodyCount);
            bwriter.Write(LoadedItemCount);
            bwriter.Write(ReusableParticleCount);
            bwriter.Write(AnimatedBodyControllerCount);
            bwriter.Write(SceneNodeCount);
            bwriter.Write(ParticleMachineCount);
            bwriter.Write(ParticleMachineWorldCount);
            // LoadedCollectionsInfo is written last and read last, through its own streaming
            // constructor.
            this.LoadedCollectionsInfo.Write(bwriter);
        }

        public GameLevelStats(BinaryReader breader, GameInstance GameInstance)
        { 
            MeshNames = SerialUtilities.ReadStringArray(breader);
            TextureNames = SerialUtilities.ReadStringArray(breader);
            FurTextureNames = SerialUtilities.ReadStringArray(breader);
            CubeTextureNames = SerialUtilities.ReadStringArray(breader);
            Effects = SerialUtilities.ReadIntArray(breader);
            PhysicsMeshNames = SerialUtilities.ReadStringArray(breader);
            SoundNames = SerialUtilities.ReadStringArray(breader);

            VisibleWorldAABBMax = SerialUtilities.ReadVector3(breader);
            VisibleWorldAABBMin = SerialUtilities.ReadVector3(breader);

            PhysicsWorldCenter = SerialUtilities.ReadVector3(breader);
            PhysicsWorldDimensions = SerialUtilities.ReadVector3(breader);

            PhysBodyCount = breader.ReadInt32();
            LoadedItemCount = breader.ReadInt32();
            ReusableParticleCount = breader.ReadInt32();
            AnimatedBodyControllerCount = breader.ReadInt32();
            SceneNodeCount = breader.ReadInt32();
            ParticleMachineCount = breader.ReadInt32();
            ParticleMachineWorldCount = breader.ReadInt32();

            LoadedCollectionsInfo = new LoadedCollectionsInfo(breader);
        }
    }
}
