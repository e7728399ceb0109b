using System;
using MadManWaveSound;
using Base3DWrappers;

namespace ZombieFighter
{
    public class FakeSound :SoundPlayerInterface
    {
        public void Animate(float SecondsElapsed, Base3DWrappers.Vector3Class listenerPos, Base3DWrappers.Vector3Class listeningFacingDir, Base3DWrappers.Vector3Class listeningUpDir, Base3DWrappers.Vector3Class listeningVelocity)
        { }

        public bool Mute
        {
            get
            {
                return false;
            } 
            set 
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Returns 0 without touching SoundFile, so a missing or bad path never fails here.
        /// </summary>
        public int LoadSound(string SoundFile)
        {
            return 0;
        }

        public int LoadSound(string SoundFile, MadManWaveSound.PositionUpdateableSoundSource PhysSource)
        {
            return 0;
        }

        public int LoadSound(string SoundFile, Vector3Class SourcePosition)
        { 
            return 0;
        }

        public void FreeSound(int SoundID)
        { }

        public void PlaySound(int SoundID, bool Looping, bool EnablePlayCheck)
        {}

        public void ResetSound(int SoundID)
        { }

        public void StopSound(int SoundID)
        { }

        /// <summary>
        /// False for any ID, including the 0 handed out by LoadSound, so anything polling for a
        /// sound to end sees it ended at once.
        /// </summary>
        public bool SoundIsPlaying(int SoundID)
        {
            return false;
        }

        /// <summary>
        /// Calls Del synchronously before returning, as if the sound had already finished; a null
        /// Del throws because a null delegate is invoked.
        /// </summary>
        public void PlaySound(int SoundID, bool Looping, MadManWaveSound.SoundFinishedDelegate Del)
        {
            Del();
        }

        public string[] GetLoadedSounds()
        { 
            throw new NotImplementedException();
        }

        public void PauseActiveSounds()
        { }

        public void ResumePausedSounds()
        { }

        public void StopPausedSounds()
        { }

        public void PrepForLevel(int LevelIndex)
        { }

        public void DebugLoopTest(int SoundID)
        { }

        public void SetSoundVolume(int SoundID, float Volume)
        { }

        public void SetSoundPitch(int SoundID, float Pitch)
        { }

        public void SetSoundPan(int SoundID, float Pan)
        { }

        public void SetGlobalSoundOverride(int SoundID, bool GlobalSoundOverride)
        { }

        public void PrepSound(int SoundID)
        { }
    
        public void StopAllSounds()
        { }
    }
}
