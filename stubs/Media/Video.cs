// Stands in for XNA's Video, VideoPlayer and the content reader of Video, which MonoGame DesktopGL
// does not implement. A Video is a length and a frame size read from its .xnb; the player decodes
// nothing: it plays by the clock (a pause holds it) and its frame is a blank texture of the
// video's size. A namespace of their own, as MonoGame's Media namespace has the types that throw.
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Stubs.Media
{
    public class Video
    {
        public TimeSpan Duration { get; internal set; }
        public int Width { get; internal set; }
        public int Height { get; internal set; }

        /// <summary>
        /// The device the content manager loaded the video for; the player's frames are made on it.
        /// </summary>
        internal GraphicsDevice GraphicsDevice;
    }

    /// <summary>
    /// Reads a Video's .xnb: Int32 duration in milliseconds, Int32 width, Int32 height.
    /// </summary>
    public class VideoReader : ContentTypeReader<Video>
    {
        protected override Video Read(ContentReader input, Video existingInstance)
        {
            IGraphicsDeviceService Service = (IGraphicsDeviceService)input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            return new Video
            {
                Duration = TimeSpan.FromMilliseconds(input.ReadInt32()),
                Width = input.ReadInt32(),
                Height = input.ReadInt32(),
                GraphicsDevice = Service.GraphicsDevice
            };
        }
    }

    public class VideoPlayer : IDisposable
    {
        private readonly Stopwatch clock = new Stopwatch();
        private MediaState state = MediaState.Stopped;
        private Video video;
        private Texture2D frame;

        public float Volume { get; set; } = 1.0f;

        /// <summary>
        /// Playing until the video's duration has passed on the clock, then Stopped.
        /// </summary>
        public MediaState State
        {
            get
            {
                if (state == MediaState.Playing && clock.Elapsed >= video.Duration)
                    Stop();
                return state;
            }
        }

        public void Play(Video video)
        {
            if (video != this.video)
            {
                frame?.Dispose();
                frame = null;
            }
            this.video = video;
            clock.Restart();
            state = MediaState.Playing;
        }

        public void Pause()
        {
            if (State == MediaState.Playing)
            {
                clock.Stop();
                state = MediaState.Paused;
            }
        }

        public void Resume()
        {
            if (state == MediaState.Paused)
            {
                clock.Start();
                state = MediaState.Playing;
            }
        }

        public void Stop()
        {
            clock.Reset();
            state = MediaState.Stopped;
        }

        /// <summary>
        /// The current frame: a black texture of the video's size, made once.
        /// </summary>
        public Texture2D GetTexture()
        {
            if (frame == null)
            {
                frame = new Texture2D(video.GraphicsDevice, video.Width, video.Height);
                Color[] Black = new Color[video.Width * video.Height];
                Array.Fill(Black, Color.Black);
                frame.SetData(Black);
            }
            return frame;
        }

        public void Dispose()
        {
            frame?.Dispose();
        }
    }
}
