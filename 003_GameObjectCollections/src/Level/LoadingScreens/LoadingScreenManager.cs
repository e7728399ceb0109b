/*
 * Plays a serialized list of loading-screen commands in order, layering each started command over
 * those already active. Animate starts commands until one is blocking and removes layers below a
 * finished clearing command. It also sets the global load lock while an active command needs it.
 * Rendering is paced to 60 frames per second with an elapsed-time accumulator that PreRenderSleep
 * reads and Render consumes. A looping main sound follows each new command's MainSoundOn flag.
 */
using GameObjects;
using Utilities;
using Base3DWrappers;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;

using System.IO;

namespace GameObjectCollections.Level.LoadingScreens
{
    public class LoadingScreenManager
    {
        private const float LoadingRenderFPS = 60.0f;
        public static float LoadingRenderFrameRate = 1.0f / LoadingRenderFPS;

        private float RenderElapsedTime = .0f;

        public GameObjects.SoundWrapper MainLoopSound;

        public LoadingScreenCommand[] Commands = new LoadingScreenCommand[0];
        private Utilities.ExtendableArray<LoadingScreenCommand> ActiveCommands;

        private int CurrentCommand = -1;

        public LoadingScreenManager(GameInstance GameInstance)
        {
            this.GameInstance = GameInstance;
            MainLoopSound = new GameObjects.SoundWrapper(GameInstance, new EntityNameStruct());
            ActiveCommands = new ExtendableArray<LoadingScreenCommand>();
        }
        /// <summary>
        /// Reads the command count, each command and then the main sound, which is the order Write
        /// uses.
        /// </summary>
        public LoadingScreenManager(GameInstance GameInstance, BinaryReader breader)
        {
            this.GameInstance = GameInstance;
            Commands = new LoadingScreenCommand[breader.ReadInt32()];
            for (int Loop = 0; Loop < Commands.Length; Loop++)
            {
                Commands[Loop] = new LoadingScreenCommand(GameInstance, breader);
            }
            ActiveCommands = new ExtendableArray<LoadingScreenCommand>(Commands.Length);

            MainLoopSound = new GameObjects.SoundWrapper(breader, GameInstance);
            MainLoopSound.DebugLoopTest();
        }
        public void Write(BinaryWriter bwriter)
        {
            bwriter.Write(Commands.Length);
            for (int Loop = 0; Loop < Commands.Length; Loop++)
            {
                Commands[Loop].Write(bwriter);
            }
            MainLoopSound.Write(bwriter);
        }

        /// <summary>
        /// The first call moves CurrentCommand from -1 to 0 and starts command 0 if there is one.
        /// Later calls animate every active layer. A finished command with ClearOtherLayers removes
        /// all layers below it, and when several do, the last one decides. Removal runs from the
        /// top index down so lower indices stay valid. Commands [A not blocking, B blocking, C]
        /// start A and B, and C starts only when B stops reporting IsBlocking.
        /// </summary>
        public void Animate(float SecondsElapsed)
        {
            RenderElapsedTime += SecondsElapsed;

            if (CurrentCommand < 0)
            {
                CurrentCommand++;

                if (Commands.Length > 0)
                {
                    Commands[CurrentCommand].Activate();
                    ActiveCommands.Add(Commands[CurrentCommand]);
                    SoundCheck();
                }
            }
            else
            {
                bool BlockingActive = false;
                int LayerClear = -1;
                for (int Loop = 0; Loop < ActiveCommands.Count; Loop++)
                {
                    ActiveCommands[Loop].Animate(SecondsElapsed);
                    if (ActiveCommands[Loop].ClearOtherLayers && ActiveCommands[Loop].IsDone)
                    {
                        LayerClear = Loop - 1;
                    }
                    else if (ActiveCommands[Loop].IsActive)
                    {
                        BlockingActive = BlockingActive || ActiveCommands[Loop].GlobalLoadLock;
                    }
                }
                for (int Loop = LayerClear; Loop >= 0; Loop--)
                {
                    ActiveCommands.RemoveAt(Loop);
                }
                if (!FinishOverride)
                {
                    GlobalTempValues.GlobalLoadLock = BlockingActive;
                    DontSleep = BlockingActive;
                }
            }

            while (CurrentCommand < Commands.Length - 1 && !Commands[CurrentCommand].IsBlocking)
            {
                CurrentCommand++;
                Commands[CurrentCommand].Activate();
                ActiveCommands.Add(Commands[CurrentCommand]);
                SoundCheck();
            }
        }
        /// <summary>
        /// Starts or stops the looping sound only when its state differs from the current command's
        /// flag.
        /// </summary>
        private void SoundCheck()
        {
            if (Commands[CurrentCommand].MainSoundOn && !MainLoopSound.IsPlaying)
            {
                MainLoopSound.Play(true);
            }
            else if (!Commands[CurrentCommand].MainSoundOn && MainLoopSound.IsPlaying)
            {
                MainLoopSound.Stop();
            }
        }
        private bool DontSleep = false;
        /// <summary>
        /// Returns the seconds left until the next render frame, or -1 while a locking command is
        /// active. At 1/60 s per frame with 0.01 s elapsed, this is about 0.0067 s; it goes
        /// negative when rendering is behind.
        /// </summary>
        public float PreRenderSleep()
        {
            if (DontSleep)
            {
                return -1;
            }
            return LoadingRenderFrameRate - RenderElapsedTime;
        }

        public void Render()
        {
            // Drops whole frame periods and keeps the remainder: 0.04 s elapsed leaves about
            // 0.0067 s.
            while (RenderElapsedTime >= LoadingRenderFrameRate)
            {
                RenderElapsedTime -= LoadingRenderFrameRate;
            }
            for (int Loop = 0; Loop < ActiveCommands.Count; Loop++)
            {
                ActiveCommands[Loop].Render();
            }
        }

        public bool IsFinished
        {
            get
            {
                // Also true with no commands at all, or once the last command is current and done.
                return FinishOverride || Commands.Length == 0 || (CurrentCommand == Commands.Length - 1 && Commands[CurrentCommand].IsDone);
            }
            set
            {
                // Setting this clears the global load lock, and while the override is on, Animate
                // no longer sets the lock.
                GlobalTempValues.GlobalLoadLock = false;
                FinishOverride = value;
            }
        }
        public void Stop()
        {
            MainLoopSound.Stop();
        }

        public void Reset()
        {
            CurrentCommand = -1;
            FinishOverride = false;
            GlobalTempValues.GlobalLoadLock = false;
            ActiveCommands.Clear();
            MainLoopSound.Reset();
        }
        /// <summary>
        /// Starts directly at StartCommand when it is in range, without a SoundCheck. Any other
        /// value leaves no active layers, and Animate treats a negative value as a fresh start.
        /// </summary>
        public void Reset(int StartCommand)
        {
            GlobalTempValues.GlobalLoadLock = false;
            CurrentCommand = StartCommand;
            FinishOverride = false;
            ActiveCommands.Clear();
            if (StartCommand >= 0 && StartCommand < Commands.Length)
            {
                Commands[CurrentCommand].Activate();
                ActiveCommands.Add(Commands[CurrentCommand]);
            }
            MainLoopSound.Reset();
        }

        public void Dispose()
        {
            for (int Loop = 0; Loop < Commands.Length; Loop++)
            {
                Commands[Loop].Dispose();
            }
            MainLoopSound.Dispose();
        }

        private GameObjects.GameInstance GameInstance;

        private bool FinishOverride = false;
    }
}
