/*
 * Drives XBOXSoundPlayer with a stub content loader that returns a short synthetic tone. Sounds
 * are loaded by file name and then handled only through the integer id LoadSound returns. The
 * tests cover volume and pitch, looping against one-shot playback once the tone's length has
 * passed, and pausing that leaves global-override sounds running.
 */
using System;
using System.IO;
using System.Threading;
using Base3DWrappers;
using MadManWaveSound.SoundEffectVersion;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace ZombieFighter.Tests.Sound
{
    public class SoundEffectPlayerTests
    {
        /// <summary>
        /// Hands every Load a fresh 0.1 s mono tone, as the content loader hands the player a
        /// SoundEffect.
        /// </summary>
        class ToneLoader : BinaryContentLoaderInterface
        {
            /// <summary>
            /// Holds the name of the last Load call so a test can check how the player turned its
            /// path into a content name.
            /// </summary>
            public string Loaded;
            public T Load<T>(string filename)
            {
                Loaded = filename;
                // 4410 samples at 44100 Hz is 0.1 s; each 16-bit sample takes two bytes.
                byte[] Buffer = new byte[4410 * 2];
                for (int i = 0; i < 4410; i++)
                {
                    // A sine with amplitude 8000 stays well inside the range of short, so the cast
                    // cannot wrap.
                    short Sample = (short)(8000 * Math.Sin(i * 0.1));
                    // Samples are stored little-endian, low byte first and then the high byte,
                    // which is the 16-bit PCM layout SoundEffect reads.
                    Buffer[i * 2] = (byte)Sample;
                    Buffer[i * 2 + 1] = (byte)(Sample >> 8);
                }
                // T is generic, so the SoundEffect has to be cast through object before it can be
                // returned as T.
                return (T)(object)new SoundEffect(Buffer, 44100, AudioChannels.Mono);
            }
            public BinaryReader LoadContent(string filename) { throw new NotSupportedException(); }
            public string RootDirectory { get { return ""; } }
            public bool FileIsValid(string Filename) { return true; }
            public bool MeshByteLoad { get { return false; } }
        }

        [Fact]
        public void LoadedSoundPlaysTakesVolumeAndPitchAndStops()
        {
            ToneLoader Loader = new ToneLoader();
            XBOXSoundPlayer Player = new XBOXSoundPlayer(Loader);
            int Id = Player.LoadSound("Sfx\\beep.wav");
            // The ".wav" extension is expected to be stripped before the name reaches the loader,
            // so "Sfx\\beep.wav" arrives as "Sfx\\beep".
            Assert.Equal("Sfx\\beep", Loader.Loaded);

            Player.PlaySound(Id, false, false);
            Assert.True(Player.SoundIsPlaying(Id));
            Player.SetSoundVolume(Id, 0.5f);
            Player.SetSoundPitch(Id, -0.5f);
            Assert.Equal(0.5f, Player.GetSoundVolume(Id));
            // A negative pitch is accepted and read back exactly as it was set.
            Assert.Equal(-0.5f, Player.GetSoundPitch(Id));
            Player.StopSound(Id);
            Assert.False(Player.SoundIsPlaying(Id));
        }

        [Fact]
        public void LoopingSoundStillPlaysAfterItsLength()
        {
            XBOXSoundPlayer Player = new XBOXSoundPlayer(new ToneLoader());
            int Looped = Player.LoadSound("loop.wav");
            int Once = Player.LoadSound("once.wav");
            int Prepped = Player.LoadSound("prepped.wav");
            Player.PlaySound(Looped, true, false);
            Player.PlaySound(Once, false, false);
            // A sound prepared ahead, as a riff is, loops when its first play asks for it.
            Player.PrepSound(Prepped);
            Player.PlaySound(Prepped, true, false);
            // 400 ms is four times the 0.1 s tone, so by then the one-shot sound has ended and
            // only looping sounds can still be playing.
            Thread.Sleep(400);
            Assert.True(Player.SoundIsPlaying(Looped));
            Assert.True(Player.SoundIsPlaying(Prepped));
            Assert.False(Player.SoundIsPlaying(Once));
            // Stopping here keeps the two looping sounds from playing on after the test ends.
            Player.StopAllSounds();
        }

        [Fact]
        public void PauseSkipsGlobalOverrideSoundsAndResumeRestartsThePaused()
        {
            XBOXSoundPlayer Player = new XBOXSoundPlayer(new ToneLoader());
            int Scene = Player.LoadSound("scene.wav");
            int Menu = Player.LoadSound("menu.wav");
            // The override flag is set before Menu plays and is what lets Menu keep playing
            // through PauseActiveSounds.
            Player.SetGlobalSoundOverride(Menu, true);
            Player.PlaySound(Scene, true, false);
            Player.PlaySound(Menu, true, false);

            Player.PauseActiveSounds();
            Assert.False(Player.SoundIsPlaying(Scene));
            Assert.True(Player.SoundIsPlaying(Menu));
            // Only Scene was paused, so it is the only sound this call restarts.
            Player.ResumePausedSounds();
            Assert.True(Player.SoundIsPlaying(Scene));
            Player.StopAllSounds();
        }
    }
}
