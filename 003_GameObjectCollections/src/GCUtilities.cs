/*
 * Provides scene-wide helpers that walk every node in GameInstance.Scene and act on each node
 * according to its ItemType and CollectionType. PrepSceneForRun binds enemy wrappers, moving
 * platforms, level cameras, level music and characters to the running player. It then resets the
 * scene and records each node's transform for later resets. ResetScene, StopMusic and ResumeMusic
 * use the same node walk, while PauseScene and UnPauseScene only pause and resume sounds through
 * the sound player. SetLightGrouping enables the lights named in one group and disables all other
 * lights.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameObjectCollections.CharacterController;
using MadMan3D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameObjectCollections.CharacterController.StateMachine;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using MadMan3DPhysics;
using MadMan3D.Definitions.MadCamera;
using GameObjects.Entity;
using GameObjectCollections.Level;

namespace GameObjectCollections
{
    public static class GCUtilities
    {
        public static void PrepSceneForRun(GameInstance GameInstance, UserCharacter Running_Player1, Guid CameraID, bool FreeCamera)
        {
            // Clears sounds left paused so they cannot resume into the new run.
            GameInstance.SoundPlayer.StopPausedSounds();
            foreach (GameObject rNode in GameInstance.Scene.GetNodes())
            {
                if (rNode.Disposed)
                    continue;

                // ItemType is tested before the BaseCollection cast, so nodes that are not
                // collections never reach the cast.
                if (rNode.ItemType == GameItemTypes.Collection && ((BaseCollection)rNode).CollectionType == CollectionTypes.EnemyWrapper)
                {
                    ((EnemyWrapper)rNode).SetOpponent(Running_Player1);
                }

                if (rNode.ItemType == GameItemTypes.Collection && ((BaseCollection)rNode).CollectionType == CollectionTypes.MovingPlatform)
                {
                    ((MovingPlatform.GameMovingPlatform)rNode).Activate(Running_Player1);
                }

                // With FreeCamera set, level cameras are not initialized.
                if (!FreeCamera && rNode.ItemType == GameItemTypes.Collection && ((BaseCollection)rNode).CollectionType == CollectionTypes.LevelCamera)
                {
                    ((Level.LevelCamera)rNode).InitializeCamera(GameInstance, Running_Player1, 0.0f, CameraID);
                }

                if (rNode.ItemType == GameItemTypes.Collection && ((BaseCollection)rNode).CollectionType == CollectionTypes.LevelMusic)
                {
                    ((Level.LevelMusic)rNode).InitializeMusic(GameInstance, Running_Player1);
                }


                // Characters are bound to the running player as well, through
                // GameCharacter.Initialize.
                if (rNode is GameCharacter)
                {
                    ((GameCharacter)rNode).Initialize(Running_Player1);
                }

                // This call runs inside the loop, once per live node. Each time, it resets the
                // whole scene and animates it at zero elapsed time before that node's transform is
                // stored.
                ResetScene(GameInstance, false);

                // Stored after the reset, so the saved transform is the post-reset one.
                rNode.StoreTransformForReset();
            }
        }

        public static void ResetScene(GameInstance GameInstance, bool ViewZombies)
        {
            GameInstance.SoundPlayer.StopPausedSounds();

            GameInstance.Scene.Reset();
            foreach (GameObject rNode in GameInstance.Scene.GetNodes())
            {
                if (rNode.Disposed)
                    continue;

                // Only nodes that are both GameCharacter and EnemyWrapper qualify, and the
                // wrapper's first collection node is cast to EnemyCharacter.
                if (rNode is GameCharacter && rNode is EnemyWrapper)
                {
                    // ViewZombies forces that enemy to be enabled, marks it visible and poses it
                    // at zero elapsed time.
                    if (ViewZombies)
                    {
                        ((EnemyCharacter)(((EnemyWrapper)rNode).CollectionNodes[0])).SetEnabled(true, false);
                        ((EnemyCharacter)(((EnemyWrapper)rNode).CollectionNodes[0])).CharacterNode.VisibleCheckResult = true;
                        ((EnemyCharacter)(((EnemyWrapper)rNode).CollectionNodes[0])).CharacterNode.Animate(0f);
                    }
                }
            }

            // A zero-second animate refreshes every node after the reset without advancing time.
            GameInstance.Scene.Animate(0f);
        }

        public static void StopMusic(GameInstance GameInstance)
        {
            foreach (GameObject rNode in GameInstance.Scene.GetNodes())
            {
                // Matches LevelMusic collections by CollectionType and mutes each through
                // StopMusic.
                if (rNode.ItemType == GameItemTypes.Collection && ((BaseCollection)rNode).CollectionType == CollectionTypes.LevelMusic)
                {
                    ((LevelMusic)rNode).StopMusic();
                }
            }
        }

        public static void ResumeMusic(GameInstance GameInstance)
        {
            foreach (GameObject rNode in GameInstance.Scene.GetNodes())
            {
                // ResumeMusic only clears each instance's Mute flag; playback continues on the
                // next Animate.
                if (rNode.ItemType == GameItemTypes.Collection && ((BaseCollection)rNode).CollectionType == CollectionTypes.LevelMusic)
                {
                    ((LevelMusic)rNode).ResumeMusic();
                }
            }
        }


        public static void PauseScene(GameInstance GameInstance)
        {
            GameInstance.SoundPlayer.PauseActiveSounds();
        }

        public static void UnPauseScene(GameInstance GameInstance)
        {
            GameInstance.SoundPlayer.ResumePausedSounds();
        }

        /// <summary>
        /// Global setting with All as the default. The last four names alias the first four, so
        /// Full equals All, Standard equals Some, Minimal equals Few and Off equals None.
        /// </summary>
        public static GlobalRumbleStates GlobalRumbleEnable = GlobalRumbleStates.All;
        public enum GlobalRumbleStates
        {
            All,
            Some,
            Few,
            None,
            Full = All,
            Standard = Some,
            Minimal = Few,
            Off = None
        }

        public static void SetLightGrouping(GameInstance GameInstance, Dictionary<string, LightGroup> LightGroupings, string Key)
        {
            List<string> GroupingNames = null;
            // A null or empty Key leaves GroupingNames null, which enables every light and keeps
            // the current global light. A key missing from LightGroupings throws
            // KeyNotFoundException.
            if (!String.IsNullOrEmpty(Key))
            {
                GroupingNames = LightGroupings[Key].LightNames;
                GameInstance.RenderController.SetGlobalLight(LightGroupings[Key].GlobalLight);
            }
            foreach (GameObject rNode in GameInstance.Scene.GetNodes())
            {
                if (rNode.ItemType != GameItemTypes.Light)
                    continue;

                // Membership is matched on UniqueName, and each enabled light also gets
                // ResetLight.
                if (GroupingNames == null || GroupingNames.Contains(rNode.UniqueName))
                {
                    rNode.AsLight.ResetLight();
                    rNode.Enabled = true;
                }
                else
                {
                    rNode.Enabled = false;
                }
            }
        }
    }
}
