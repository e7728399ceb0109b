/*
 * Holds the services a running game shares, such as the physics world, render controller, sound
 * player, content loader, event timer and scene, and exposes them through properties. It also
 * keeps a count of objects being loaded. Worker threads register in a list of waiting flags and
 * update their own flag, so the caller can tell when every registered thread is waiting. The flag
 * list is guarded by locking on the list itself; the load counter and the other fields have no
 * locking.
 */
using System;
using System.Collections.Generic;
using MadMan3D.Definitions;
using MadMan3DPhysics;
using MadManWaveSound;
using Base3DWrappers;
using System.Threading;

namespace GameObjects
{
    public class GameInstance
    {
        public SceneBase Scene;
        public bool IsMultiThreaded = false;
        public VibrateInterface Vibrato;
        public AchievementInterface Achievement;

        private PhysicsWorld physicsWorld;
        private MadMan3D.Definitions.RenderControllerInterface renderController;
        private SoundPlayerInterface soundPlayer;
        private string contentDirectory;

        private EventTimer eventTimer;
        public string CurrentLoadingObject = "";

        private BinaryContentLoaderInterface binaryContentLoader;
        /// <summary>
        /// Plain counter raised and lowered by the Incr and Decr calls; the item name passed to
        /// them is not stored.
        /// </summary>
        int CurrentGameObectLoadingCount = 0;
        /// <summary>
        /// One flag per registered extra thread, indexed by the value AddExtraThread returned; the
        /// list is also the lock object for every access.
        /// </summary>
        private List<bool> ExtraThreadsWaiting = new List<bool>();

        public bool AnimateThreadLocked = false;

        /// <summary>
        /// Services are stored before SceneBase is built with this instance, while Vibrato and
        /// Achievement are set only afterwards, so the scene constructor would find those two still
        /// null. The content directory is read from the loader, so BinaryContentLoader must not be
        /// null.
        /// </summary>
        public GameInstance(MadMan3D.Definitions.RenderControllerInterface RenderController, MadMan3DPhysics.PhysicsWorld PhysicsWorld, MadManWaveSound.SoundPlayerInterface SoundPlayer, 
            BinaryContentLoaderInterface BinaryContentLoader, VibrateInterface Vibrato, AchievementInterface Achievement)
        {
            this.binaryContentLoader = BinaryContentLoader;
            this.renderController = RenderController;
            this.physicsWorld = PhysicsWorld;
            this.soundPlayer = SoundPlayer;
            this.contentDirectory = binaryContentLoader.RootDirectory;

            this.eventTimer = new EventTimer();
            this.Scene = new SceneBase(this);
            this.Vibrato = Vibrato;
            this.Achievement = Achievement;
        }

        /// <summary>
        /// Sets only the sound player and content directory; the physics world, render controller,
        /// loader, event timer and Scene stay null.
        /// </summary>
        public GameInstance(SoundPlayerInterface SoundPlayer, string ContentDirectory)
        {
            this.soundPlayer = SoundPlayer;
            this.contentDirectory = ContentDirectory;
        }

        public MadMan3DPhysics.PhysicsWorld PhysicsWorld
        {
            get { return physicsWorld; }
        }
        
        public MadManWaveSound.SoundPlayerInterface SoundPlayer
        {
            get { return soundPlayer; }
        }

        public MadMan3D.Definitions.RenderControllerInterface RenderController
        {
            get { return renderController; }
            set { renderController = value; }
        }

        public string ContentDirectory
        {
            get { return contentDirectory; }
        }

        public EventTimer EventTimer
        {
            get { return eventTimer; }
        }

        public BinaryContentLoaderInterface BinaryContentLoader
        {
            get { return this.binaryContentLoader; }
        }

        public int CurrentLoadingCount
        {
            get { return CurrentGameObectLoadingCount; }
        }

        public void CurrentLoadingCount_Incr(EntityNameStruct ItemName)
        {
            CurrentGameObectLoadingCount++;
        }

        public void CurrentLoadingCount_Decr(EntityNameStruct ItemName)
        {
            CurrentGameObectLoadingCount--;
        }

        public void CurrentLoadingCount_Clear()
        {
            CurrentGameObectLoadingCount = 0;
        }

        /// <summary>
        /// Appends a not-waiting flag and returns its index, which the thread then passes to
        /// SetThreadWaiting; the first call returns 0, the next 1.
        /// </summary>
        public int AddExtraThread()
        {
            int ret;
            Monitor.Enter(ExtraThreadsWaiting);
            try
            {
                this.ExtraThreadsWaiting.Add(false);
                ret = this.ExtraThreadsWaiting.Count - 1;
            }
            finally
            {
                Monitor.Exit(ExtraThreadsWaiting);
            }

            return ret;
        }

        public void SetThreadWaiting(int Index, bool Waiting)
        {
            Monitor.Enter(ExtraThreadsWaiting);
            try
            {
                this.ExtraThreadsWaiting[Index] = Waiting;
            }
            finally
            {
                Monitor.Exit(ExtraThreadsWaiting);
            }
        }

        /// <summary>
        /// True when every flag is set, and also when no thread has registered, since the loop then
        /// never clears the result. With flags [true, false] it returns false at index 1.
        /// </summary>
        public bool AllThreadsWaiting
        {
            get
            {
                bool ret = true;
                Monitor.Enter(ExtraThreadsWaiting);
                try
                {
                    for (int i = 0; i < ExtraThreadsWaiting.Count; i++)
                    {
                        if(!ExtraThreadsWaiting[i])
                        {
                            ret = false;
                            break;
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(ExtraThreadsWaiting);
                }
                return ret;
            }
        }
    }
}
