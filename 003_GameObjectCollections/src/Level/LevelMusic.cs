/*
 * Plays level music split into sectors, each a MusicSector, with the collection's physics volumes
 * marking the borders between them. Only CurrentSector is animated each frame, and only while a
 * running player is set and neither this instance's Mute nor the static GlobalMusicMute is on.
 * When the player's body enters a border volume, the side of entry is recorded; when it leaves,
 * the side of exit decides whether the player crossed into that volume's sector or went back. The
 * last instance to run InitializeMusic is held statically so the global mute can stop it.
 */
using System;
using System.Linq;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity;
using Base3DWrappers;
using GameObjects;
using GameObjectCollections.CharacterController;
using MadMan3D.Definitions.MadCamera;
using System.IO;
using Microsoft.Xna.Framework.Audio;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using MadMan3DPhysics;
using Utilities;

namespace GameObjectCollections.Level
{
    public class LevelMusic : BaseCollection
    {
        public override CollectionTypes CollectionType { get { return CollectionTypes.LevelMusic; } }

        /// <summary>
        /// Sector a+1 is entered through CollectionNodes[a]; sector 0 has no border volume of its
        /// own.
        /// </summary>
        public MusicSector[] MusicSectors;

        private int CurrentSector;

        private static bool globalMusicMute;
        public static bool GlobalMusicMute
        {
            get { return globalMusicMute; }
            set
            {
                // Setting the same value returns early. Setting true stops the current sector of
                // CurrentLevelMusic; setting false restarts nothing directly, and sector updates
                // resume on the next Animate.
                if (globalMusicMute == value)
                    return;
                globalMusicMute = value;
                if (globalMusicMute)
                {
                    if(CurrentLevelMusic != null)
                        CurrentLevelMusic.MusicSectors[CurrentLevelMusic.CurrentSector].StopMusic();
                }
            }
        }
        private static LevelMusic CurrentLevelMusic;

        public LevelMusic(GameInstance GameInstance)
            : base(GameInstance)
        {
            // Starts with one default sector.
            MusicSectors = new MusicSector[] { new MusicSector() };
        }

        public LevelMusic(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            // Reads a count, then that many sectors, in the same layout Write produces.
            MusicSectors = new MusicSector[breader.ReadInt32()];
            for (int a = 0; a < MusicSectors.Length; a++)
            {
                MusicSectors[a] = new MusicSector(GameInstance, breader);
                // For each sector after the first, its border volume is configured so it neither
                // pushes nor is pushed, and its collidable types are cleared to Player1ForceBody
                // only.
                if (a > 0)
                {
                    ((GamePhysicsEntity)(CollectionNodes[a - 1].AsEmptyPhysicsVolume)).PhysicsBody.AffectedByOtherBodies = false;
                    ((GamePhysicsEntity)(CollectionNodes[a - 1].AsEmptyPhysicsVolume)).PhysicsBody.AffectOtherBodies = false;
                    ((GamePhysicsEntity)(CollectionNodes[a - 1].AsEmptyPhysicsVolume)).PhysicsBody.CollidableBodyTypes.Clear();
                    ((GamePhysicsEntity)(CollectionNodes[a - 1].AsEmptyPhysicsVolume)).PhysicsBody.CollidableBodyTypes.Add(BodyTypes.Player1ForceBody);
                }
            }
        }

        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write(MusicSectors.Length);
            for (int a = 0; a < MusicSectors.Length; a++)
            {
                MusicSectors[a].Write(bwriter);
            }
        }

        public void IncrementSector()
        {
            // Clamped at the last sector: with 3 sectors, a call while on sector 2 stays on 2 and
            // enables it again.
            CurrentSector = Math.Min(CurrentSector + 1, MusicSectors.Length - 1);
            MusicSectors[CurrentSector].EnableSector();
        }

        UserCharacter Running_Player1;
        bool Mute;

        public void InitializeMusic(GameInstance GameInstance, UserCharacter Running_Player1)
        {
            this.Running_Player1 = Running_Player1;
            CurrentSector = 0;
            MusicSectors[CurrentSector].EnableSector();
            Mute = false;
            // Registers this instance as the one GlobalMusicMute stops.
            CurrentLevelMusic = this;
        }

        public override void Reset()
        {
            base.Reset();
            // Reset stops the music and sets Mute, and Mute stays set until InitializeMusic or
            // ResumeMusic clears it.
            StopMusic();
        }

        public void StopMusic()
        {
            Mute = true;
            MusicSectors[CurrentSector].StopMusic();
        }

        public void ResumeMusic()
        {
            // Only clears Mute; the current sector is animated again on the next Animate.
            Mute = false;
        }

        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);
            // Before InitializeMusic sets Running_Player1, no sector is animated.
            if (Running_Player1 == null || Mute || GlobalMusicMute)
                return;

            MusicSectors[CurrentSector].AnimateSector(SecondsElapsed);
        }

        public override void OnCollisionBegin(Body HitBody, GameObjects.Entity.GameObject GameObject, ExtendableArray<ContactInfo> Info)
        {
            base.OnCollisionBegin(HitBody, GameObject, Info);
            // Only collisions from the running player's hierarchy are counted.
            if (GameObject.TopLevelParent != Running_Player1)
                return;

            int HitNodeIndex = -1;
            for (int a = 0; a < CollectionNodes.Length; a++)
            {
                if (HitBody == ((GamePhysicsEntity)(CollectionNodes[a].AsEmptyPhysicsVolume)).PhysicsBody)
                {
                    // Volume a borders sector a+1, hence the offset.
                    HitNodeIndex = a + 1;
                    break;
                }
            }

            // Recorded on the first entry only: the flattened vector from the player to the
            // volume, and the sector playing at that moment. Nothing in this class resets
            // InitialHitVector, so later crossings reuse it.
            if (MusicSectors[HitNodeIndex].InitialHitVector == null)
            {
                MusicSectors[HitNodeIndex].InitialHitVector = Vector3Class.Create();
                MusicSectors[HitNodeIndex].InitialHitVector.SetAs_Subtract(CollectionNodes[HitNodeIndex - 1].Position, Running_Player1.Position);
                MusicSectors[HitNodeIndex].InitialHitVector.Y = 0f;

                MusicSectors[HitNodeIndex].PreviousSector = CurrentSector;
            }
        }

        public override void OnCollisionEnd(Body HitBody, GameObjects.Entity.GameObject GameObject)
        {
            base.OnCollisionEnd(HitBody, GameObject);
            if (GameObject.TopLevelParent != Running_Player1)
                return;

            int HitNodeIndex = -1;
            for (int a = 0; a < CollectionNodes.Length; a++)
            {
                if (HitBody == ((GamePhysicsEntity)(CollectionNodes[a].AsEmptyPhysicsVolume)).PhysicsBody)
                {
                    HitNodeIndex = a + 1;
                    break;
                }
            }

            // Compares the flattened player-to-volume vector at exit with the one recorded at
            // entry. A positive dot means the player left on the entry side, so the previous
            // sector is restored. For example, entry (0,0,2) and exit (0,0,1) give 2 and revert;
            // exit (0,0,-1) gives -2 and keeps the new sector.
            tempV.SetAs_Subtract(CollectionNodes[HitNodeIndex - 1].Position, Running_Player1.Position);
            tempV.Y = 0f;
            Vector3Class.Dot(tempV, MusicSectors[HitNodeIndex].InitialHitVector, out temp);
            if (temp > 0f)
            {
                HitNodeIndex = MusicSectors[HitNodeIndex].PreviousSector;
            }

            // The sector is enabled only on a real change, so backing out into the current sector
            // does nothing.
            if (CurrentSector != HitNodeIndex)
            {
                CurrentSector = HitNodeIndex;
                MusicSectors[CurrentSector].EnableSector();
            }
        }

        /// <summary>
        /// The parameterless check always returns true, while the camera-specific one always
        /// returns false.
        /// </summary>
        public override bool IsVisibleByCamera()
        {
            return true;
        }

        public override bool IsVisibleByCamera(CameraInfo Camera)
        {
            return false;
        }

        /// <summary>
        /// Transform and position setters are ignored, so the collection cannot be moved.
        /// </summary>
        public override void SetNonScaledTransform(MatrixClass Value)
        {
            return;

        }

        public override void SetPosition(Vector3Class Value)
        {
            return;

        }

        public override void SetNonScaledTransform(MatrixClass Value, bool MoveCollection)
        {
            return;
        }

        /// <summary>
        /// Always marks itself visible, so the visibility check never excludes it.
        /// </summary>
        public override void VisibleCheck()
        {
            this.VisibleCheckResult = true;
        }

        /// <summary>
        /// Always top level, and the setter throws on any assignment.
        /// </summary>
        public override bool TopLevel
        {
            get { return true; }
            set { throw new Exception("Setting Top Level Exception slzdkjvh9h8"); }
        }

        public override void Dispose()
        {
            base.Dispose();

            // Disposes every sector.
            foreach (MusicSector muSector in MusicSectors)
            {
                muSector.Dispose();
            }
        }
    }
}
