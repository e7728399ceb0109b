/*
 * Base classes for named device resources, and the texture wrappers built on them. Mad3DObject
 * gives each resource name-based equality and hashing, a reference count whose setter rejects
 * negative values, and empty device-lost, device-reset and dispose hooks. MadTexture stores a
 * Texture with a type tag and disposes it at most once. MadVideoTexture instead hands out the
 * current frame of a video player, fetched again on every read of Texture.
 */
using System;
using MadMan3D.Definitions;
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework.Media;
using Video = Stubs.Media.Video;
using VideoPlayer = Stubs.Media.VideoPlayer;



namespace MadMan3D.Rendering.DeviceManager
{
    public class Mad3DObject
    {

        public String Name;
        private Int32 refCount;

        public Mad3DObject(String Name)
        {
            this.Name = Name;
            // Starts at -1, a value the setter itself refuses, so -1 is only seen before the first
            // assignment.
            this.refCount = -1;
        }

        public Int32 RefCount { 
            get { return refCount; } 
            set { 
                if(value<0){
                    throw new Exception("Mad3DCollection logic error ksudhi ref count < 0");
                }
                refCount=value;
            } 
        }

        /// <summary>
        /// Two objects with the same Name are equal whatever their type or other state, consistent
        /// with GetHashCode; a null Name makes GetHashCode throw.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Mad3DObject)
            {
                return Name == ((Mad3DObject)obj).Name;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
 	        return Name.GetHashCode();
        }

        public override string ToString()
        {
 	        return Name + "(Mad3DObject)";
        }

        public virtual void OnDeviceLost()
        {
        }

        public virtual void OnDeviceReset(GraphicsDevice device)
        {
        }

        public virtual void Dispose()
        {
        }
    }

    namespace MadTextureManager
    {

        class MadTexture : Mad3DObject
        {
            virtual public Texture Texture
            {
                get { return this.texture; }
                set
                {
                    this.texture = value;
                }
            }

            private Texture texture;
            public TextureManager.TextureTypes TextureType;

            /// <summary>
            /// Unchecked casts that throw InvalidCastException when the object is not that subtype.
            /// </summary>
            public MadRenderTarget AsRenderTarget { get { return ((MadRenderTarget)this); } }
            public MadFurTexture AsFurTexture { get { return ((MadFurTexture)this); } }

            public MadTexture(String Name, Texture Texture, TextureManager.TextureTypes TextureType)
                : base(Name)
            {
                this.Texture = Texture;
                this.TextureType = TextureType;
            }



            /// <summary>
            /// The reference is nulled after disposal, so a second Dispose does nothing.
            /// </summary>
            public override void Dispose()
            {
                if (Texture != null)
                {
                    Texture.Dispose();
                    this.Texture = null;
                }
            }

            public override void OnDeviceLost()
            {

            }

            public override void OnDeviceReset(GraphicsDevice device)
            {

            }
        }

        /// <summary>
        /// The base constructor assigns null to Texture, which dispatches to this class's override.
        /// The null passes the setter's check, so construction succeeds, while any later non-null
        /// assignment throws.
        /// </summary>
        class MadVideoTexture : MadTexture, VideoTextureInterface
        {
            #region VideoTexture


            Video Video;
            VideoPlayer VideoPlayer;
            

            public MadVideoTexture(String Name, Video Video)
                : base(Name, null, TextureManager.TextureTypes.Video)
            {
                this.Video = Video;
                VideoPlayer = new VideoPlayer();
            }

            /// <summary>
            /// Starts playback from stopped, resumes from paused, and ignores the call while
            /// already playing.
            /// </summary>
            public void Play()
            {
                switch (VideoPlayer.State)
                {
                    case MediaState.Stopped:
                        VideoPlayer.Play(Video);
                        break;
                    case MediaState.Paused:
                        VideoPlayer.Resume();
                        break;
                }
            }

            public float Volume
            {
                get { return VideoPlayer.Volume; }
                set { VideoPlayer.Volume = value; }
            }

            /// <summary>
            /// Only a playing video is paused; calls in other states are ignored.
            /// </summary>
            public void Pause()
            {
                switch (VideoPlayer.State)
                {
                    case MediaState.Playing:
                        VideoPlayer.Pause();
                        break;
                }
            }

            /// <summary>
            /// Stops from either playing or paused; a stopped video is left alone.
            /// </summary>
            public void Stop()
            {
                switch (VideoPlayer.State)
                {
                    case MediaState.Paused:
                    case MediaState.Playing:
                        VideoPlayer.Stop();
                        break;
                }
            }

            public bool IsPlaying { get { return VideoPlayer.State == MediaState.Playing; } }
            public bool IsPaused { get { return VideoPlayer.State == MediaState.Paused; } }
            public bool IsStopped { get { return VideoPlayer.State == MediaState.Stopped; } }

            public void Update()
            {
                // Stores the player's current frame in this class's own texture field, which the
                // Texture getter returns.
                this.texture = VideoPlayer.GetTexture();
            }

           
            private Texture2D texture;
            /// <summary>
            /// Every get fetches the current frame again, so two reads can return different
            /// textures.
            /// </summary>
            public override Texture Texture
            {
                get
                {
                    Update();
                    return texture;
                }
                set
                {
                    if (value != null)
                    {
                        throw new Exception();
                    }
                }
            }

            #endregion
            /// <summary>
            /// Disposes only the player; frames already fetched from it are not disposed here.
            /// </summary>
            public override void Dispose()
            {
                VideoPlayer.Dispose();
            }

            public override void OnDeviceLost()
            {

            }

            public override void OnDeviceReset(GraphicsDevice device)
            {

            }
        }
    }
}
