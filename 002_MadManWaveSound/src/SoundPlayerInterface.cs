/*
 * Declares the contract for a sound player that hands out int IDs. LoadSound returns an ID, and
 * the playback, volume, pitch, pan and free calls take that ID. Animate passes in elapsed seconds
 * and the listener's position, facing, up direction and velocity.
 */
using System;
using Microsoft.Xna.Framework.Audio;
using Base3DWrappers;


namespace MadManWaveSound
{
    public interface SoundPlayerInterface
    {
        void Animate(float SecondsElapsed, Vector3Class listenerPos, Vector3Class listeningFacingDir, Vector3Class listeningUpDir, Vector3Class listeningVelocity);
        int LoadSound(string SoundFile);
        /// <summary>
        /// These overloads attach the loaded sound to a PositionUpdateableSoundSource or to a fixed
        /// Vector3Class position.
        /// </summary>
        int LoadSound(string SoundFile, PositionUpdateableSoundSource PhysSource);
        int LoadSound(string SoundFile, Vector3Class SourcePosition);
        void FreeSound(int SoundID);
        void PlaySound(int SoundID, bool Looping, bool EnablePlayCheck);
        /// <summary>
        /// Takes a SoundFinishedDelegate where the other overload takes the play-check flag.
        /// </summary>
        void PlaySound(int SoundID, bool Looping, SoundFinishedDelegate Del);
        void ResetSound(int SoundID);
        void StopSound(int SoundID);
        bool SoundIsPlaying(int SoundID);
        void SetSoundVolume(int SoundID, float Volume);
        void SetSoundPitch(int SoundID, float Pitch);
        void SetSoundPan(int SoundID, float Pan);
        void SetGlobalSoundOverride(int SoundID, bool GlobalSoundOverride);
        bool Mute { get; set; }
        void PrepForLevel(int LevelIndex);
        String[] GetLoadedSounds();
        /// <summary>
        /// Works together with ResumePausedSounds and StopPausedSounds, which act on the sounds
        /// paused here.
        /// </summary>
        void PauseActiveSounds();
        void ResumePausedSounds();
        void StopPausedSounds();
        void DebugLoopTest(int SoundID);

        //Unsorted
        void PrepSound(int SoundID);
        void StopAllSounds();
    } //SoundPlayerInterface
} //MadManWaveSound
