/*
 * Wraps one named sound asset and the integer handle the game's sound player returns for it; a
 * negative handle means nothing is loaded. Both constructors load the sound only when the name
 * resolves to a valid sound item. Play retries loading on demand, and Reset, Stop and Dispose do
 * nothing while no handle is held. Dispose frees the handle and returns the wrapper to the
 * unloaded state, and Write stores only the name.
 */
using System.IO;

namespace GameObjects
{
    public class SoundWrapper
    {
        public EntityNameStruct Name;
        GameInstance GameInstance;
        /// <summary>
        /// -1 means not loaded; each handle check tests for a negative value.
        /// </summary>
        int SoundID = -1;
        string filename;

        public SoundWrapper(GameInstance GameInstance, EntityNameStruct Name)
        {
            this.GameInstance = GameInstance;
            this.Name = Name;
            if (IsValid)
            {
                Initialize();
            }
        }

        public bool IsValid
        {
            get
            {
                return Name.IsValid(GameInstance, GameItemTypes.Sound);
            }
        }

        /// <summary>
        /// The file name is resolved once and cached; each call asks the player for a handle.
        /// </summary>
        public void Initialize()
        {
            if (IsValid)
            {
                if (filename == null)
                {
                    filename = Name.GetFile(GameInstance, GameItemTypes.Sound);
                }
                SoundID = GameInstance.SoundPlayer.LoadSound(filename);
            }
        }

        public bool IsPlaying
        {
            get
            {
                if (SoundID < 0)
                {
                    return false;
                }
                return GameInstance.SoundPlayer.SoundIsPlaying(SoundID);
            }
        }

        /// <summary>
        /// Plays with the play check turned off.
        /// </summary>
        public void Play(bool Loop = false)
        {
            Play(Loop, false);
        }

        public void Play(bool Loop, bool EnablePlayCheck)
        {
            // Loads on demand, so a sound whose file was invalid at construction can still load
            // later.
            if (SoundID < 0 && IsValid)
            {
                Initialize();
            }
            if (SoundID >= 0)
            {
                GameInstance.SoundPlayer.PlaySound(SoundID, Loop, EnablePlayCheck);
            }
        }

        public void Reset()
        {
            if (SoundID >= 0)
            {
                GameInstance.SoundPlayer.ResetSound(SoundID);
            }
        }

        public void Stop()
        {
            if (SoundID >= 0)
            {
                GameInstance.SoundPlayer.StopSound(SoundID);
            }
        }

        public void Dispose()
        {
            if (SoundID >= 0)
            {
                GameInstance.SoundPlayer.FreeSound(SoundID);
                // Resetting to -1 lets a later Play load the sound again.
                SoundID = -1;
            }
        }

        /// <summary>
        /// Reads only the name; loading then follows the same validity check as the other
        /// constructor.
        /// </summary>
        public SoundWrapper(BinaryReader breader, GameInstance GameInstance)
        {
            this.GameInstance = GameInstance;
            Name = new EntityNameStruct(breader);
            if (IsValid)
            {
                Initialize();
            }
        }

        public void DebugLoopTest()
        {
            if (IsValid)
            {
                GameInstance.SoundPlayer.DebugLoopTest(SoundID);
            }
        }

        public void Write(BinaryWriter bwriter)
        {
            Name.Write(bwriter);
        }

        public void SetGlobalSoundOverride(bool Enable)
        {
            GameInstance.SoundPlayer.SetGlobalSoundOverride(SoundID, Enable);
        }
    }
}
