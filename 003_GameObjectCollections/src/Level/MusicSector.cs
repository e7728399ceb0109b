/*
 * Holds the music tracks for one level sector, read from and written to a stream as a count
 * followed by each track. While a sector is animated, a random track is started whenever no track
 * is playing or the last one has stopped. The playing track is held in a static field, so every
 * sector shares it, and StopMusic on any sector stops it.
 */
using System;

namespace GameObjectCollections.Level
{
    public class MusicSector
    {
        public Base3DWrappers.Vector3Class InitialHitVector;

        /// <summary>
        /// Starts as an empty array, so a sector made with the parameterless constructor has no
        /// tracks and plays nothing.
        /// </summary>
        public GameObjects.SoundWrapper[] Tracks = new GameObjects.SoundWrapper[0];

        public int PreviousSector = -1;

        static Random Random = new Random();

        public MusicSector() { }
        public MusicSector(GameObjects.GameInstance GameInstance, System.IO.BinaryReader breader)
        {
            // The count comes first; each track then reads its own data from the stream in order,
            // matching Write.
            Tracks = new GameObjects.SoundWrapper[breader.ReadInt32()];
            for (int i = 0; i < Tracks.Length; i++)
            {
                Tracks[i] = new GameObjects.SoundWrapper(breader, GameInstance);
            }
        }

        public void Write(System.IO.BinaryWriter bwriter)
        {
            bwriter.Write(Tracks.Length);
            for (int i = 0; i < Tracks.Length; i++)
                Tracks[i].Write(bwriter);
        }

        static GameObjects.SoundWrapper CurrentSound = null;

        public void EnableSector()
        {
        }

        public void StopMusic()
        {
            if (CurrentSound == null) return;

            CurrentSound.Stop();
            CurrentSound = null;
        }

        internal void AnimateSector(float SecondsElapsed)
        {
            if (CurrentSound == null || !CurrentSound.IsPlaying)
            {
                if (Tracks.Length > 0)
                {
                    // Picked at random from all tracks, so the track that just finished can be
                    // picked again.
                    CurrentSound = Tracks[Random.Next(Tracks.Length)];
                    // Reset before Play so that a track which played earlier starts again from its
                    // reset state.
                    CurrentSound.Reset();
                    CurrentSound.Play();
                }
            }
        }

        public void Dispose()
        {
            for (int i = 0; i < Tracks.Length; i++)
            {
                Tracks[i].Dispose();
            }
        }
    }
}
