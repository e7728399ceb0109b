/*
 * Plays sounds through XNA SoundEffect instances and gives callers integer IDs that index the
 * LoadedSounds list. Each LoadSound call loads the named asset through the content loader and
 * wraps it in a SoundEffectWrapper and a SoundResource. The resource goes into the first free
 * slot, and later calls pass that ID back to play, stop, pause or adjust the sound. SoundResource
 * creates its SoundEffectInstance lazily on PrepSound or Play and keeps volume, pan and pitch so
 * they can be set before the instance exists. Every Play also goes through a shared ring that
 * stops older sounds. Animate must be called regularly, because that is where finished-sound
 * delegates fire.
 */
#define RELEASE

using System;
using System.Collections.Generic;

using Base3DWrappers;
using Microsoft.Xna.Framework.Audio;
using System.IO;

namespace MadManWaveSound.SoundEffectVersion
{
    public class XBOXSoundPlayer : SoundPlayerInterface
    {
        /// <summary>
        /// Indexed by sound ID. FreeSound sets a slot to null and InsertSoundResource refills the
        /// lowest null slot, so IDs are reused after freeing.
        /// </summary>
        List<SoundResource> LoadedSounds = new List<SoundResource>();
        /// <summary>
        /// Holds at most one pending callback per sound ID; PlaySound with a delegate overwrites
        /// any earlier one for the same ID.
        /// </summary>
        Dictionary<int, SoundFinishedDelegate> SoundFinishedDelegates = new Dictionary<int,SoundFinishedDelegate>();
        protected BinaryContentLoaderInterface BinaryContentLoader;

        public XBOXSoundPlayer(BinaryContentLoaderInterface BinaryContentLoader)
        {
            this.BinaryContentLoader = BinaryContentLoader;
        }

        /// <summary>
        /// Returns the new sound's ID: the first null slot if there is one, else a new slot at the
        /// end. Example: with slots [A, null, C] the resource goes to index 1; with [A, B] it is
        /// appended at index 2.
        /// </summary>
        private int InsertSoundResource(SoundResource SoundResource)
        {
            lock (LoadedSounds)
            {
                for (int i = 0; i < LoadedSounds.Count; i++)
                {
                    if (LoadedSounds[i] == null)
                    {
                        LoadedSounds[i] = SoundResource;
                        return i;
                    }
                }

                LoadedSounds.Add(SoundResource);
                return LoadedSounds.Count - 1;
            }
        }
        /// <summary>
        /// Keyed by the file name as passed in, extension included; GetLoadedSounds lists these
        /// keys.
        /// </summary>
        private Dictionary<string, SoundEffectWrapper> bufferCache = new Dictionary<string, SoundEffectWrapper>();
        private bool mute;

        /// <summary>
        /// Loads and caches the asset only when the file is absent or its cached wrapper has been
        /// disposed. Returns false when the loader returns null, and the cache is then left
        /// unchanged.
        /// </summary>
        private bool precacheSound(string soundFile, bool mono)
        {
            if (!bufferCache.ContainsKey(soundFile) || bufferCache[soundFile].Disposed)
            {
                SoundEffect SoundEffect;

                // Drops the last four characters, such as a ".wav" extension, so "boom.wav"
                // becomes "boom". A name shorter than four characters makes Substring throw
                // ArgumentOutOfRangeException.
                string SoundEffectName = soundFile.Substring(0, soundFile.Length - 4);

                SoundEffect = BinaryContentLoader.Load<SoundEffect>(SoundEffectName);

                if (SoundEffect == null)
                {
                    return false;
                }
                else
                {

                    bufferCache[soundFile] = new SoundEffectWrapper(SoundEffect);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the new sound ID, or -1 when the asset cannot be loaded. Callers must check for
        /// -1 before passing the ID on, since the other methods index LoadedSounds directly.
        /// </summary>
        public int LoadSound(string SoundFile)
        {
            Utilities.TimeProbe.start("SoundLoad");
            SoundEffectWrapper SoundEffectWrapper = getSoundBuffer(SoundFile, false);
            if (SoundEffectWrapper == null)
            {
                return -1;
            }
            else
            {
                SoundResource SoundResource = new SoundResource(SoundEffectWrapper);
                Utilities.TimeProbe.end("SoundLoad", false, int.MaxValue, Utilities.TimeProbe.GetTimeInSeconds());
                return InsertSoundResource(SoundResource);

            }
        }
        /// <summary>
        /// Same flow as the plain overload, but PhysSource is also stored on the new resource.
        /// </summary>
        public int LoadSound(string SoundFile, PositionUpdateableSoundSource PhysSource)
        {
            Utilities.TimeProbe.start("SoundLoad");
            SoundEffectWrapper SoundEffectWrapper = getSoundBuffer(SoundFile, false);
            if (SoundEffectWrapper == null)
            {
                return -1;
            }
            else
            {
                SoundResource SoundResource = new SoundResource(SoundEffectWrapper, PhysSource);
                Utilities.TimeProbe.end("SoundLoad", false, int.MaxValue, Utilities.TimeProbe.GetTimeInSeconds());
                return InsertSoundResource(SoundResource);
            }
        }
        public int LoadSound(string SoundFile, Vector3Class SourcePosition)
        {
            Utilities.TimeProbe.start("SoundLoad");
            SoundEffectWrapper SoundEffectWrapper = getSoundBuffer(SoundFile, false);
            if (SoundEffectWrapper == null)
            {
                return -1;
            }
            else
            {
                SoundResource SoundResource = new SoundResource(SoundEffectWrapper, SourcePosition);
                Utilities.TimeProbe.end("SoundLoad", false, int.MaxValue, Utilities.TimeProbe.GetTimeInSeconds());
                return InsertSoundResource(SoundResource);
            }
        }

        /// <summary>
        /// Loads a fresh SoundEffectWrapper on every call without consulting bufferCache, so each
        /// loaded sound has its own wrapper. The SoundResource constructor then raises that
        /// wrapper's reference count to one. Returns null when the loader returns null.
        /// </summary>
        private SoundEffectWrapper getSoundBuffer(string soundFile, bool mono)
        {

            SoundEffect SoundEffect;

            string SoundEffectName = soundFile.Substring(0, soundFile.Length - 4);
            SoundEffect = BinaryContentLoader.Load<SoundEffect>(SoundEffectName);

            if (SoundEffect == null)
            {
                return null;
            }
            return new SoundEffectWrapper(SoundEffect);
        }

        /// <summary>
        /// Disposes the resource, which drops its wrapper reference, then empties the slot so the
        /// ID can be reused. Any pending finished delegate fires last and is removed, so Animate
        /// never looks up this now-null slot for it.
        /// </summary>
        public void FreeSound(int SoundID)
        {
            LoadedSounds[SoundID].Dispose();
            LoadedSounds[SoundID] = null;
            OnSoundFinished(SoundID);
        }
        /// <summary>
        /// Does nothing while muted. Calling OnSoundFinished after Play fires and removes any
        /// delegate left over from an earlier PlaySound call for this ID.
        /// </summary>
        public void PlaySound(int SoundID, bool Looping, bool EnablePlayCheck)
        {//Don't think that enableplaycheck should be ignored.
            if (Mute) return;
            LoadedSounds[SoundID].Play(Looping);
            OnSoundFinished(SoundID);
        }
        /// <summary>
        /// OnSoundFinished runs before the new delegate is stored, so an earlier delegate for this
        /// ID fires now. The new one waits until Animate finds the sound no longer playing. While
        /// muted nothing is stored, so Del never fires.
        /// </summary>
        public void PlaySound(int SoundID, bool Looping, SoundFinishedDelegate Del)
        {
            if (Mute) return;
            LoadedSounds[SoundID].Play(Looping);
            OnSoundFinished(SoundID);
            SoundFinishedDelegates[SoundID] = Del;
        }
        /// <summary>
        /// Behaves like StopSound: the instance is stopped at once and kept for the next Play.
        /// </summary>
        public void ResetSound(int SoundID)
        {
            LoadedSounds[SoundID].Reset();
            OnSoundFinished(SoundID);
        }
        /// <summary>
        /// Stops the sound at once and fires any pending finished delegate for it.
        /// </summary>
        public void StopSound(int SoundID)
        {
            LoadedSounds[SoundID].Stop();
            OnSoundFinished(SoundID);
        }
        /// <summary>
        /// Reads false before the first Play or PrepSound, when there is no instance yet, and also
        /// while the sound is paused.
        /// </summary>
        public bool SoundIsPlaying(int SoundID)
        {
            return LoadedSounds[SoundID].IsPlaying;
        }
        public float GetSoundVolume(int SoundID)
        {
            return LoadedSounds[SoundID].Volume;
        }
        public void SetSoundVolume(int SoundID, float Volume)
        {
            LoadedSounds[SoundID].Volume = Volume;
        }
        public float GetSoundPan(int SoundID)
        {
            return LoadedSounds[SoundID].Pan;
        }
        public void SetSoundPan(int SoundID, float Pan)
        {
            LoadedSounds[SoundID].Pan = Pan;
        }
        public float GetSoundPitch(int SoundID)
        {
            return LoadedSounds[SoundID].Pitch;
        }
        public void SetSoundPitch(int SoundID, float Pitch)
        {
            LoadedSounds[SoundID].Pitch = Pitch;
        }
        /// <summary>
        /// A marked sound is skipped by PauseActiveSounds and keeps playing.
        /// </summary>
        public void SetGlobalSoundOverride(int Index, bool GlobalSoundOverride)
        {
            LoadedSounds[Index].GlobalSoundOverride = GlobalSoundOverride;
        }

        /// <summary>
        /// The entry is removed before it is invoked, so a delegate fires at most once. A delegate
        /// that registers a new one for the same ID through PlaySound is therefore not removed by
        /// this call.
        /// </summary>
        private void OnSoundFinished(int SoundID)
        {
            if (SoundFinishedDelegates.ContainsKey(SoundID))
            {  //hmmm.. concurrent modification of sound finished.
                SoundFinishedDelegate o = SoundFinishedDelegates[SoundID];
                SoundFinishedDelegates.Remove(SoundID);
                o();
            }
        }

        /// <summary>
        /// Must run regularly: this is where finished delegates fire for sounds that stopped on
        /// their own.
        /// </summary>
        public void Animate(float SecondsElapsed, Vector3Class listenerPos, Vector3Class listeningFacingDir, Vector3Class listeningUpDir, Vector3Class listeningVelocity)
        {
            lock (LoadedSounds)
            {
                for (int i = 0; i < LoadedSounds.Count; i++)
                {
                    if (LoadedSounds[i] != null)
                    {
                        LoadedSounds[i].Animate();
                    }
                }
            }

            // Finished IDs are collected first because OnSoundFinished removes dictionary entries,
            // and removing while enumerating Keys would throw InvalidOperationException.
            if (SoundFinishedDelegates.Count > 0)
            {
                List<int> Finished = new List<int>();
                foreach (int SoundID in SoundFinishedDelegates.Keys)
                {
                    // A registered ID still has its resource here, since FreeSound removes the
                    // delegate when it clears the slot.
                    if (!LoadedSounds[SoundID].IsPlaying)
                    {
                        Finished.Add(SoundID);
                    }
                }

                foreach (int SoundID in Finished)
                {
                    OnSoundFinished(SoundID);
                }
            }
        }


        /// <summary>
        /// Setting either value stops every playing sound before storing it. While muted, both
        /// PlaySound overloads return without playing.
        /// </summary>
        public bool Mute
        {
            get
            {
                return mute;
            }
            set
            {
                for (int i = 0; i < LoadedSounds.Count; i++)
                {
                    if (LoadedSounds[i] != null)
                    {
                        if (LoadedSounds[i].IsPlaying)
                        {
                            LoadedSounds[i].Stop();
                        }
                    }
                }

                mute = value;
            }
        }

        /// <summary>
        /// Lists the file names held in bufferCache, which precacheSound fills.
        /// </summary>
        public string[] GetLoadedSounds()
        {
            List<string> Sounds = new List<string>();
            foreach (string Sound in bufferCache.Keys)
            {
                Sounds.Add(Sound);
            }
            return Sounds.ToArray();
        }

        /// <summary>
        /// Pauses playing sounds and marks them, so ResumePausedSounds and StopPausedSounds act
        /// only on sounds paused this way.
        /// </summary>
        public void PauseActiveSounds()
        {
            for (int i = 0; i < LoadedSounds.Count; i++)
            {
                if (LoadedSounds[i] != null)
                {
                    if (LoadedSounds[i].IsPlaying)
                    {
                        LoadedSounds[i].Internal_Pause();
                    }
                }
            }
        }
        public void ResumePausedSounds()
        {
            for (int i = 0; i < LoadedSounds.Count; i++)
            {
                if (LoadedSounds[i] != null)
                {
                    if (LoadedSounds[i].Internal_IsPaused)
                    {
                        LoadedSounds[i].Internal_UnPause();
                    }
                }
            }
        }
        /// <summary>
        /// Stops the sounds PauseActiveSounds paused and clears their marks, so a later
        /// ResumePausedSounds skips them.
        /// </summary>
        public void StopPausedSounds()
        {
            for (int i = 0; i < LoadedSounds.Count; i++)
            {
                if (LoadedSounds[i] != null)
                {
                    if (LoadedSounds[i].Internal_IsPaused)
                    {
                        LoadedSounds[i].Internal_Stop();
                    }
                }
            }
        }

        public void StopAllSounds()
        {
            for (int i = 0; i < LoadedSounds.Count; i++)
            {
                if (LoadedSounds[i] != null)
                {
                    LoadedSounds[i].Stop();
                }
            }
        }

        /// <summary>
        /// Creates the instance ahead of the first Play, or stops an existing one.
        /// </summary>
        public void PrepSound(int SoundID)
        {
            LoadedSounds[SoundID].PrepSound();
        }

        public void GameThreadAnimate()
        {
            //nothing.
        }

        public void PrepForLevel(int LevelIndex)
        {
            //nothing. yet.
        }

        public void DebugLoopTest(int SoundID)
        {
        }
    }

    /// <summary>
    /// One loaded sound: a reference to its SoundEffectWrapper, a lazily created
    /// SoundEffectInstance, and the volume, pan and pitch to apply to that instance.
    /// </summary>
    public class SoundResource
    {
        public SoundEffectWrapper SoundEffectWrapper;
        public SoundEffectInstance SoundEffectInstance;
        public PositionUpdateableSoundSource PhysSource;
        public bool GlobalSoundOverride;

        private bool mute;

        /// <summary>
        /// Volume starts at 1, which is full volume. Pan and pitch start at 0, which XNA treats as
        /// centred and unshifted.
        /// </summary>
        private float _Volume = 1;
        private float _Pan;
        private float _Pitch;
        private bool internal_IsPaused;
        private bool prepped;

        /// <summary>
        /// Each constructor raises the wrapper's reference count. Dispose lowers it, and the effect
        /// is disposed when the count reaches zero.
        /// </summary>
        private void Init(SoundEffectWrapper SoundEffectWrapper)
        {
            this.SoundEffectWrapper = SoundEffectWrapper;
            SoundEffectWrapper.IncrRef();
        }

        public SoundResource(SoundEffectWrapper SoundEffectWrapper)
        {
            Init(SoundEffectWrapper);

        }
        public SoundResource(SoundEffectWrapper SoundEffectWrapper, PositionUpdateableSoundSource PhysSource)
        {
            Init(SoundEffectWrapper);
            this.PhysSource = PhysSource;

        }
        public SoundResource(SoundEffectWrapper SoundEffectWrapper, Vector3Class Position)
        {
            Init(SoundEffectWrapper);
        }
        
        /// <summary>
        /// Releases the instance first, then this resource's wrapper reference.
        /// </summary>
        public void Dispose()
        {
            if (SoundEffectInstance != null)
            {
                SoundEffectInstance.Dispose();
                SoundEffectInstance = null;
            }

            SoundEffectWrapper.DecrRef();
        }
        public void Animate()
        {
            /**          simple 2d sound for now.

             **/
           
        }

        private static Vector3Class tempV = Vector3Class.Create();
        /// <summary>
        /// Ring of the last 30 resources passed to MaxPlayCheck, shared by all resources.
        /// </summary>
        private static SoundResource[] PlayingSounds = new SoundResource[30];
        /// <summary>
        /// Starts at -1 so the first Play advances it to slot 0.
        /// </summary>
        private static int PlayingSoundsPtr = -1;


        /// <summary>
        /// The setter stores the value and pushes it to the instance once one exists; Play copies
        /// it again before each start.
        /// </summary>
        public float Volume
        {
            get
            {
                return _Volume;
            }
            set
            {
                _Volume = value;
                if (SoundEffectInstance != null)
                {
                    SoundEffectInstance.Volume = Volume;
                }
            }
        }

        public float Pan
        {
            get
            {
                return _Pan;
            }
            set
            {
                _Pan = value;
                if (SoundEffectInstance != null)
                {
                    SoundEffectInstance.Pan = Pan;
                }
            }
        }

        public float Pitch
        {
            get
            {
                return _Pitch;
            }
            set
            {
                _Pitch = value;
                if (SoundEffectInstance != null)
                {
                    SoundEffectInstance.Pitch = Pitch;
                }
            }
        }

        public void Reset()
        {
            if (SoundEffectInstance == null) return;
            if (SoundEffectInstance.State != SoundState.Stopped)
            {
                SoundEffectInstance.Stop(true);
            }
        }

        /// <summary>
        /// Returns at once if the sound is already playing, so repeated calls do not restart it. A
        /// paused instance resumes where it stopped; a stopped or new one starts from the
        /// beginning.
        /// </summary>
        public void Play(bool Looping)
        {
            if (mute) return;
            if (IsPlaying) return;

            if (SoundEffectInstance == null)
            {
                SoundEffectInstance = SoundEffectWrapper.SoundEffect.CreateInstance();
                SoundEffectInstance.IsLooped = Looping;
            }
            if (prepped)
            {
                SoundEffectInstance.IsLooped = Looping;
                prepped = false;
            }

            // IsLooped is fixed when the instance is created, so a later call with the other
            // Looping value throws. A prepped instance takes its Looping value on the first Play.
            if (SoundEffectInstance.IsLooped != Looping)
            {
                throw new Exception("Sound Resource Loop Mismatch");
            }

            // Volume, pan and pitch may have been set before the instance existed, so they are
            // copied over before playing.
            SoundEffectInstance.Volume = Volume;
            SoundEffectInstance.Pan = Pan;
            SoundEffectInstance.Pitch = Pitch;

            // May stop the resource that was stored in the ring 30 calls ago.
            SoundResource.MaxPlayCheck(this);

            if (SoundEffectInstance.State == SoundState.Paused)
            {
                SoundEffectInstance.Resume();
            }
            else
            {
                SoundEffectInstance.Play();
            }
        }

        /// <summary>
        /// Reads false while paused, so a paused sound counts as not playing and Play resumes it.
        /// </summary>
        public bool IsPlaying
        {
            get
            {

                return SoundEffectInstance != null && SoundEffectInstance.State == SoundState.Playing;
            }
        }

        /// <summary>
        /// Stop(true) stops immediately; the instance is kept and reused by the next Play.
        /// </summary>
        public void Stop()
        {
            if (SoundEffectInstance == null) return;
            if (SoundEffectInstance.State != SoundState.Stopped)
            {
                SoundEffectInstance.Stop(true);
            }
        }

        /// <summary>
        /// A new instance is marked prepped so the first Play can set IsLooped from its own Looping
        /// argument. An existing instance is only stopped, so its loop setting stays.
        /// </summary>
        internal void PrepSound()
        {
            if (mute) return;
            if (SoundEffectInstance == null)
            {
                SoundEffectInstance = SoundEffectWrapper.SoundEffect.CreateInstance();
                prepped = true;
            }
            else
            {
                Reset();
            }
        }
        #region Pause
        /// <summary>
        /// Marks only sounds that were playing. ResumePausedSounds then leaves alone any sound the
        /// game paused itself. Sounds marked with GlobalSoundOverride are never paused.
        /// </summary>
        public void Internal_Pause()
        {
            if (!IsPlaying || GlobalSoundOverride) return;
            internal_IsPaused = true;
            SoundEffectInstance.Pause();
        }
        /// <summary>
        /// If the game stopped the sound while it was paused, the instance is no longer Paused and
        /// stays stopped. The mark is cleared either way.
        /// </summary>
        public void Internal_UnPause()
        {
            if (!internal_IsPaused) return;
            if (SoundEffectInstance != null)
            {
                if (SoundEffectInstance.State == SoundState.Paused)
                {
                    SoundEffectInstance.Resume();
                }
            }
            internal_IsPaused = false;
        }
        public bool Internal_IsPaused
        {
            get
            {
                return internal_IsPaused;
            }
        }
        public void Internal_Stop()
        {
            internal_IsPaused = false;
            this.Stop();
        }
        #endregion
        #region MaxPlayCheck
        /// <summary>
        /// Limits the sounds started through Play to 30 at a time. Each call advances the pointer,
        /// stops whatever resource sat in that slot and stores SR there. Example: with the pointer
        /// at 29, 29 + 1 &gt;= 30 wraps it to 0, and the resource stored there 30 calls earlier is
        /// stopped.
        /// </summary>
        private static void MaxPlayCheck(SoundResource SR)
        {
            PlayingSoundsPtr = (PlayingSoundsPtr + 1 >= PlayingSounds.Length) ? 0 : PlayingSoundsPtr + 1;
            if (PlayingSounds[PlayingSoundsPtr] != null)
            {
                PlayingSounds[PlayingSoundsPtr].Stop();
            }
            PlayingSounds[PlayingSoundsPtr] = SR;
        }
        #endregion
    }

    /// <summary>
    /// Lets SoundResources share one SoundEffect by reference count. Disposed becomes true once the
    /// count falls to zero and the effect is released.
    /// </summary>
    public class SoundEffectWrapper
    {
        public SoundEffect SoundEffect;
        private int refCount;
        public SoundEffectWrapper(SoundEffect SoundEffect)
        {
            this.SoundEffect = SoundEffect;
        }
        public bool Disposed
        {
            get
            {
                return SoundEffect == null;
            }
        }
        public void IncrRef()
        {
            refCount++;
        }
        /// <summary>
        /// At zero or below, the effect is disposed and nulled, which makes Disposed true.
        /// </summary>
        public void DecrRef()
        {
            refCount--;
            if (refCount <= 0)
            {
                SoundEffect.Dispose();
                SoundEffect = null;
            }
        }
    }
}
