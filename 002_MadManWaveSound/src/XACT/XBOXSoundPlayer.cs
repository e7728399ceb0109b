/*
 * Plays sounds through XNA's XACT audio engine and gives callers integer IDs into LoadedSounds.
 * The constructor loads the engine settings, one sound bank, and the in-memory and streaming wave
 * banks, and keeps the per-level wave bank file names for PrepForLevel. Each SoundResource turns a
 * file path into a cue name and fetches cues from the shared sound bank when needed, using a
 * separate "_looped" cue for looping play. Animate must be called each frame: it updates the
 * engine, lets each resource restart its loops or dispose finished cues, counts playing sounds,
 * and copies the listener vectors. Pan is produced by placing a 3D emitter around a fixed
 * listener.
 */
#define RELEASE

using System;
using System.Collections.Generic;

using Base3DWrappers;
using Microsoft.Xna.Framework.Audio;
using System.IO;
using Utilities;

namespace MadManWaveSound.XACT
{
    public class XBOXSoundPlayer : SoundPlayerInterface
    {
        private AudioEngine device;
        private SoundBank SoundBank;
        /// <summary>
        /// Loaded fully at start-up and kept for the player's lifetime.
        /// </summary>
        private WaveBank[] WaveBanks;
        /// <summary>
        /// Opened with the streaming constructor (offset 0, packet size 16), so their data is read
        /// from disk as cues play.
        /// </summary>
        private WaveBank[] StreamingWaveBanks;
        /// <summary>
        /// Holds at most one level bank; PrepForLevel replaces it.
        /// </summary>
        private WaveBank LevelWaveBank;
        /// <summary>
        /// Indexed by level; a null entry means that level has no bank.
        /// </summary>
        string[] LevelWaveBankFiles;
        AudioListener Listener;
        /// <summary>
        /// Indexed by sound ID. Freed slots are null and are reused by InsertSoundResource.
        /// </summary>
        ExtendableArray<SoundResource> LoadedSounds = new ExtendableArray<SoundResource>();
        private bool mute;

        public XBOXSoundPlayer(string SettingsFile, string SoundBankFile, string[] WaveBankFiles, string[] StreamingWaveBankFiles, string[] LevelWaveBankFiles)
        {
            InitializeDevice(SettingsFile, SoundBankFile, WaveBankFiles, StreamingWaveBankFiles, LevelWaveBankFiles);
        }

        /// <summary>
        /// The engine is created first because the sound bank and wave banks all take it.
        /// device.Update is then called once before any sound plays.
        /// </summary>
        private void InitializeDevice(string SettingsFile, string SoundBankFile, string[] WaveBankFiles, string[] StreamingWaveBankFiles, string[] LevelWaveBankFiles)
        {
            device = new AudioEngine(SettingsFile);

            SoundBank = new SoundBank(device, SoundBankFile);


            WaveBanks = new WaveBank[WaveBankFiles.Length];
            for (int i = 0; i < WaveBanks.Length; i++)
            {
                WaveBanks[i] = new WaveBank(device, WaveBankFiles[i]);
            }

            StreamingWaveBanks = new WaveBank[StreamingWaveBankFiles.Length];
            for (int i = 0; i < StreamingWaveBanks.Length; i++)
            {
                StreamingWaveBanks[i] = new WaveBank(device, StreamingWaveBankFiles[i], 0, 16);
            }

            LevelWaveBank = null;
            this.LevelWaveBankFiles = LevelWaveBankFiles;

            Listener = new AudioListener();
            device.Update();
        }

        /// <summary>
        /// Returns the first null slot's index, or appends. Example: slots [A, null] give 1, and
        /// [A, B] give 2.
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
        /// Turns a path into the lowercase cue name by stripping everything up to the last slash or
        /// backslash, then the last four characters. Example: "Sounds\Boom.wav" becomes "boom".
        /// With no separator, LastIndexOfAny returns -1, so the whole name is kept before trimming.
        /// </summary>
        private string DecodeSoundName(string SoundFile)
        {
            SoundFile = SoundFile.Substring(SoundFile.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
            SoundFile = SoundFile.Substring(0, SoundFile.Length - 4);
            return SoundFile.ToLower();
        }

        /// <summary>
        /// No asset is loaded here, so an ID is always returned; an unknown cue name only surfaces
        /// when a cue is fetched from the sound bank.
        /// </summary>
        public int LoadSound(string SoundFile)
        {

            SoundResource SoundResource = new SoundResource(SoundBank, DecodeSoundName(SoundFile));
            return InsertSoundResource(SoundResource);
        }
        public int LoadSound(string SoundFile, PositionUpdateableSoundSource PhysSource)
        {

            SoundResource SoundResource = new SoundResource(SoundBank, DecodeSoundName(SoundFile), PhysSource);
            return InsertSoundResource(SoundResource);

        }
        public int LoadSound(string SoundFile, Vector3Class SourcePosition)
        {
            SoundResource SoundResource = new SoundResource(SoundBank, DecodeSoundName(SoundFile), SourcePosition);
            return InsertSoundResource(SoundResource);
        }

        /// <summary>
        /// Runs under the lock so Animate cannot walk LoadedSounds while the slot is being freed.
        /// Dispose stops and releases any cue.
        /// </summary>
        public void FreeSound(int SoundID)
        {
            lock (LoadedSounds)
            {
                OnSoundFinished(SoundID);
                LoadedSounds[SoundID].Dispose();
                LoadedSounds[SoundID] = null;
            }
        }

        /// <summary>
        /// Does nothing while muted. SoundResource.Play handles looping and non-looping cues
        /// differently.
        /// </summary>
        public void PlaySound(int SoundID, bool Looping, bool EnablePlayCheck)
        {
            if (Mute) return;
            LoadedSounds[SoundID].Play(Looping, EnablePlayCheck);
            OnSoundFinished(SoundID);
        }
        /// <summary>
        /// Finished callbacks are not supported by this player; this overload always throws.
        /// </summary>
        public void PlaySound(int SoundID, bool Looping, SoundFinishedDelegate Del)
        {
            throw new Exception("sound finished not implemented");
        }
        public void ResetSound(int SoundID)
        {
            LoadedSounds[SoundID].Reset();
            OnSoundFinished(SoundID);
        }

        public void StopSound(int SoundID)
        {
            LoadedSounds[SoundID].Stop();
            OnSoundFinished(SoundID);
        }
        public void PrepSound(int SoundID)
        {
            LoadedSounds[SoundID].Prep();
        }
        public bool SoundIsPlaying(int SoundID)
        {
            return LoadedSounds[SoundID].IsPlaying;
        }
        /// <summary>
        /// Returns at once; no finished callbacks are tracked here.
        /// </summary>
        private void OnSoundFinished(int SoundID)
        {
            return;
        }

        /// <summary>
        /// Must run every frame: device.Update drives the XACT engine, and each resource's Animate
        /// restarts looping sounds and disposes finished cues. PlayingSounds is zeroed first, so
        /// after the loop it holds the number of sounds playing this frame. The listener vectors
        /// are then copied into Listener.
        /// </summary>
        public void Animate(float SecondsElapsed, Vector3Class listenerPos, Vector3Class listeningFacingDir, Vector3Class listeningUpDir, Vector3Class listeningVelocity)
        {
            device.Update();
            SoundResource.PlayingSounds = 0;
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

            Listener.Position = listenerPos.BaseVector;
            Listener.Forward = listeningFacingDir.BaseVector;
            Listener.Up = listeningUpDir.BaseVector;
            Listener.Velocity = listeningVelocity.BaseVector;
        }

        /// <summary>
        /// A marked sound is skipped by Internal_Pause during PauseActiveSounds.
        /// </summary>
        public void SetGlobalSoundOverride(int Index, bool GlobalSoundOverride)
        {
            LoadedSounds[Index].GlobalSoundOverride = GlobalSoundOverride;
        }

        /// <summary>
        /// Pauses playing sounds and marks them, so ResumePausedSounds and StopPausedSounds touch
        /// only sounds paused here.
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
        /// Stops the sounds PauseActiveSounds paused. Looping ones keep a paused cue, and the next
        /// Animate disposes it because the mark is gone.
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
        /// <summary>
        /// Non-looping cues are stopped and disposed; looping cues are only paused, as
        /// SoundResource.Stop does.
        /// </summary>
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

        public void DebugLoopTest(int SoundID)
        {
            LoadedSounds[SoundID].DebugLoopTest(true);

        }

        /// <summary>
        /// Applied at once to a current cue and to every cue fetched later.
        /// </summary>
        public void SetSoundVolume(int SoundID, float Volume)
        {
            LoadedSounds[SoundID].Volume = Volume;
        }

        public void SetSoundPan(int SoundID, float Pan)
        {
            LoadedSounds[SoundID].Pan = Pan;
        }

        public void SetSoundPitch(int SoundID, float Pitch)
        {
            LoadedSounds[SoundID].Pitch = Pitch;
        }

        /// <summary>
        /// Setting the value stops every playing sound. While muted, PlaySound returns without
        /// playing.
        /// </summary>
        public bool Mute
        {
            get { return mute; }
            set
            {
                StopAllSounds();
                mute = value;
            }
        }

        /// <summary>
        /// The cue names of the loaded sounds, each once.
        /// </summary>
        public string[] GetLoadedSounds()
        {
            List<string> Sounds = new List<string>();
            lock (LoadedSounds)
            {
                for (int i = 0; i < LoadedSounds.Count; i++)
                {
                    if (LoadedSounds[i] != null && !Sounds.Contains(LoadedSounds[i].Name))
                    {
                        Sounds.Add(LoadedSounds[i].Name);
                    }
                }
            }
            return Sounds.ToArray();
        }

        /// <summary>
        /// Disposes the previous level bank before loading the next, so at most one is held.
        /// LevelIndex must be within LevelWaveBankFiles, or the indexing throws
        /// IndexOutOfRangeException. A null entry leaves no level bank loaded.
        /// </summary>
        public void PrepForLevel(int LevelIndex)
        {
            if (LevelWaveBank != null)
            {
                LevelWaveBank.Dispose();
                LevelWaveBank = null;
            }
            if (LevelWaveBankFiles[LevelIndex] != null)
            {
                LevelWaveBank = new WaveBank(device, LevelWaveBankFiles[LevelIndex]);
            }
        }
    }

    /// <summary>
    /// One named sound: it fetches cues from the shared sound bank as needed and remembers volume,
    /// pitch, pan and looping so each new cue gets them. Only one cue is held at a time, in
    /// CurrentCue.
    /// </summary>
    public class SoundResource
    {
        private SoundBank SoundBank;
        /// <summary>
        /// Looping play uses a separate cue with a "_looped" suffix, such as "boom" and
        /// "boom_looped"; both are looked up in the same sound bank.
        /// </summary>
        private string SoundName, SoundName_Looped;
        public Cue CurrentCue;
        public PositionUpdateableSoundSource PhysSource;
        public bool GlobalSoundOverride;
        /// <summary>
        /// IsPlayingLooping means a loop should keep sounding, and it makes Animate restart the
        /// loop. Looping is the mode of the last Play and picks the cue for Prep.
        /// </summary>
        bool IsPlayingLooping, Looping;
        /// <summary>
        /// Shared by all resources: the player zeroes it in each Animate, and each playing resource
        /// adds one.
        /// </summary>
        static public int PlayingSounds = 0; //animation cycle stat.

        private bool mute;
        /// <summary>
        /// While set, Reset and Animate leave CurrentCue alone so Play can start the prepared cue.
        /// </summary>
        bool IsPrepped;
        private float _Pan;
        private float _Pitch;
        private bool EnablePlayCheck = true;
        private bool internal_IsPaused;

        private void Init(SoundBank SoundBank, string SoundName)
        {
            this.SoundName = SoundName;
            SoundName_Looped = SoundName + "_looped";
            this.SoundBank = SoundBank;
            InitPanTest();
        }

        public void DebugLoopTest(bool looping)
        {
       
        }

        public SoundResource(SoundBank SoundBank, string SoundName)
        {
            Init(SoundBank, SoundName);
        }
        public SoundResource(SoundBank SoundBank, string SoundName, PositionUpdateableSoundSource PhysSource)
        {
            Init(SoundBank, SoundName);
            this.PhysSource = PhysSource;
        }
        public SoundResource(SoundBank SoundBank, string SoundName, Vector3Class Position)
        {
            Init(SoundBank, SoundName);
        }

        public string Name
        {
            get { return SoundName; }
        }

        public void Dispose()
        {
            if (CurrentCue != null)
            {
                if (!CurrentCue.IsStopped)
                {
                    CurrentCue.Stop(AudioStopOptions.Immediate);
                }
                CurrentCue.Dispose();
                CurrentCue = null;
            }
        }

        private float _Volume = 1;
        /// <summary>
        /// A fixed listener and a movable emitter, used only to produce pan through Apply3D;
        /// InitPanTest sets them up.
        /// </summary>
        private AudioListener PanListener = new AudioListener();
        private AudioEmitter PanEmitter = new AudioEmitter();

        /// <summary>
        /// A loop whose cue is gone or no longer playing is restarted through Play. Otherwise a
        /// paused or stopped cue is disposed, unless Internal_Pause paused it or Prep prepared it.
        /// A looping sound stopped with Stop holds a paused cue, so that cue is disposed here and
        /// the next Play fetches a fresh one.
        /// </summary>
        public void Animate() //Need to kill stopped playing sounds.
        {
            if (IsPlayingLooping && (CurrentCue == null || !CurrentCue.IsPlaying))
            {
                Play(true, true);
            }
            else if (!internal_IsPaused && CurrentCue != null)
            {
                if (CurrentCue.IsPaused || CurrentCue.IsStopped)
                {
                    if (!IsPrepped)
                    {
                        CurrentCue.Dispose();
                        CurrentCue = null;
                    }
                }
            }
            if (IsPlaying) PlayingSounds++;
        }
	
        /// <summary>
        /// Fetches a new cue and applies the stored settings. Pitch and pan are applied only when
        /// nonzero, so a cue with zero pitch and pan keeps the sound bank's defaults.
        /// </summary>
        private Cue GetCue(bool Looping)
        {
            Cue Cue;
            if (Looping)
            {
                Cue = SoundBank.GetCue(SoundName_Looped);
            }
            else
            {
                Cue = SoundBank.GetCue(SoundName);
            }
            Cue.SetVariable("Volume", _Volume);
            if (_Pitch != 0) Cue.SetVariable("Pitch", _Pitch);
            if (Pan != 0)
            {
                PanTest(Cue);
            }
            return Cue;
        }

        /// <summary>
        /// Fetches a cue ahead of play using the Looping value of the last Play, which is false
        /// before any Play. Returns if already prepped. Reset runs first, while IsPrepped is still
        /// false, so any existing cue is stopped and disposed.
        /// </summary>
        public void Prep()
        {
            if (IsPrepped) return;
            Reset();
            CurrentCue = GetCue(Looping);
            IsPrepped = true;
        }

        /// <summary>
        /// IsPrepped is cleared first, so a prepared cue is taken over as CurrentCue. Non-looping:
        /// a cue that is playing or finished is disposed and a new one fetched, so each call starts
        /// the sound anew, while a prepared, unplayed cue is played as is. Looping: a paused cue
        /// resumes, a stopped one is replaced, and a playing one is left alone.
        /// </summary>
        public void Play(bool Looping, bool EnablePlayCheck)
        {
            IsPrepped = false;
            if (mute) return;
            EnablePlayCheck = true;
            this.EnablePlayCheck = EnablePlayCheck;
            try
            {
                // Set before the cue is fetched, so Animate restarts the loop even if this cue
                // stops.
                IsPlayingLooping = Looping;
                this.Looping = Looping;
                if (!Looping)
                {
                    if (CurrentCue != null)
                    {
                        if (CurrentCue.IsPlaying || CurrentCue.IsStopped)
                        {
                            CurrentCue.Dispose();
                            CurrentCue = null;
                        }
                    }
                    if (CurrentCue == null) CurrentCue = GetCue(Looping);
                    CurrentCue.Play();
                }
                else
                {
                    if (CurrentCue == null) CurrentCue = GetCue(Looping);
                    if (CurrentCue.IsPaused)
                    {
                        CurrentCue.Resume();
                    }
                    else if (!CurrentCue.IsPlaying)
                    {
                        if (CurrentCue.IsStopped)
                        {
                            CurrentCue.Dispose();
                            CurrentCue = GetCue(Looping);
                        }
                        CurrentCue.Play();
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Returns without change while prepped, so the cue from PrepSound survives ResetSound.
        /// Otherwise the cue is stopped at once and disposed, and the loop flag is cleared so
        /// Animate does not restart it.
        /// </summary>
        public void Reset()
        {
            if (IsPrepped) return;
            IsPlayingLooping = false;
            if (CurrentCue == null) return;
            if (CurrentCue.IsPlaying)
            {
                CurrentCue.Stop(AudioStopOptions.Immediate);
            }
            CurrentCue.Dispose();
            CurrentCue = null;
            IsPrepped = false;
        }
        /// <summary>
        /// Reads true for a running loop even between cues, so the player counts it and
        /// PauseActiveSounds tries to pause it.
        /// </summary>
        public bool IsPlaying
        {
            get
            {

                return IsPlayingLooping || (CurrentCue != null && CurrentCue.IsPlaying);
            }
        }

        public float Volume
        {
            get
            {
                return _Volume;
            }
            set
            {
                // Acts only on a change; the new value reaches a current cue at once and later
                // cues through GetCue.
                if (_Volume != value)
                {
                    _Volume = value;
                    if (CurrentCue != null) CurrentCue.SetVariable("Volume", _Volume);
                }
            }
        }

        /// <summary>
        /// Set through the cue variable "Pitch", as volume is; a cue gets it only when nonzero.
        /// </summary>
        public float Pitch
        {
            get
            {
                return _Pitch;
            }
            set
            {
                if (_Pitch != value)
                {
                    _Pitch = value;
                    if (CurrentCue != null) CurrentCue.SetVariable("Pitch", _Pitch);
                }
            }
        }

        /// <summary>
        /// A current cue is placed again by PanTest at once; a new cue gets pan in GetCue only when
        /// it is nonzero.
        /// </summary>
        public float Pan
        {
            get
            {
                return _Pan;
            }
            set
            {
                if (_Pan != value)
                {
                    _Pan = value;
                    if (CurrentCue != null)
                    {
                        PanTest(CurrentCue);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the prepared and loop flags first, so neither Reset nor Animate keeps or restarts
        /// the sound. A non-looping cue is stopped and disposed. A looping cue is only paused, so
        /// Play resumes it unless Animate has already disposed it.
        /// </summary>
        public void Stop()
        {
            IsPrepped = false;
            IsPlayingLooping = false;
            if (CurrentCue == null) return;
            if (!Looping)
            {
                if (CurrentCue.IsPlaying || CurrentCue.IsPaused)
                {
                    CurrentCue.Stop(AudioStopOptions.Immediate);
                }
                CurrentCue.Dispose();
                CurrentCue = null;
            }
            else
            {
                if (CurrentCue.IsPlaying && !CurrentCue.IsPaused)
                {
                    CurrentCue.Pause();
                }
            }
        }
        #region Pause
        /// <summary>
        /// Skips sounds that are not playing, already paused or stopped, or marked with
        /// GlobalSoundOverride. Clearing IsPlayingLooping keeps Animate from restarting the paused
        /// loop, and the mark keeps Animate from disposing the paused cue.
        /// </summary>
        public void Internal_Pause()
        {
            if (!IsPlaying || CurrentCue.IsPaused || CurrentCue.IsStopped || GlobalSoundOverride) return;
            internal_IsPaused = true;
            IsPlayingLooping = false;
            CurrentCue.Pause();

        }
        /// <summary>
        /// The mark is always cleared; the loop flag comes back from Looping only when a paused cue
        /// is actually resumed.
        /// </summary>
        public void Internal_UnPause()
        {
            internal_IsPaused = false;
            if (CurrentCue != null)
            {
                if (CurrentCue.IsPaused)
                {
                    IsPlayingLooping = Looping;
                    CurrentCue.Resume();
                }
            }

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
        #region pan
        /// <summary>
        /// Scratch vector shared by all instances, used to build each vector before it is assigned.
        /// </summary>
        private static Vector3Class tempV = Vector3Class.Create();


        /// <summary>
        /// Puts the listener at the origin facing +Z, with +Y up and no velocity; the emitter gets
        /// +Y up and no velocity. Only the emitter's position and facing change later, in PanTest.
        /// </summary>
        private void InitPanTest()
        {

            tempV.SetValue(0, 1, 0);
            PanListener.Up = tempV.BaseVector;
            tempV.SetValue(0, 0, 0);
            PanListener.Position = tempV.BaseVector;
            tempV.SetValue(0, 0, 0);
            PanListener.Velocity = tempV.BaseVector;
            tempV.SetValue(0, 0, 1);
            PanListener.Forward = tempV.BaseVector;
            tempV.SetValue(0, 1, 0);
            PanEmitter.Up = tempV.BaseVector;
            tempV.SetValue(0, 0, 0);
            PanEmitter.Velocity = tempV.BaseVector;
            PanEmitter.DopplerScale = 1;
        }

        /// <summary>
        /// Turns Pan into an angle of Pan times a quarter turn and puts the emitter on the unit
        /// circle around the listener at (-sin, 0, cos), facing back toward the origin. Examples:
        /// Pan 0 gives (0, 0, 1), straight ahead; Pan 1 gives (-1, 0, 0); Pan -1 gives (1, 0, 0).
        /// Apply3D then sets the cue's 3D parameters from this listener and emitter.
        /// </summary>
        private void PanTest(Cue Cue)
        {
            float angle = Pan * FloatMath.PI / 2;
            tempV.SetValue(-FloatMath.Sin(angle), 0, FloatMath.Cos(angle));
            PanEmitter.Position = tempV.BaseVector;
            tempV.Negate();
            PanEmitter.Forward = tempV.BaseVector;
            Cue.Apply3D(PanListener, PanEmitter);

        }
        #endregion

    }
}
