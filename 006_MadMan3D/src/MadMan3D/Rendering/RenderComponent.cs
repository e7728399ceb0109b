/*
 * Abstract base for screen-space render passes. It holds the owning renderer and a code string
 * that makes the pass's resource names unique, and gives access to the renderer's device manager.
 * Its texture helpers forward to the renderer and return integer handles that the texture manager
 * indexes. Subclasses implement Initialize, Resize and OnReset.
 */
using Base3DWrappers;
using Microsoft.Xna.Framework.Graphics;

namespace MadMan3D.Rendering
{
    public abstract class RenderComponent
    {
        /// <summary>
        /// Reusable vectors that subclasses fill and pass to effect parameters, so no new vector is
        /// created per frame.
        /// </summary>
        protected Vector2Class SourceDimensions = new Vector2Class();
        protected Vector2Class DestDimensions = new Vector2Class();
        protected string CodeString;
        internal MadRendererBase MadRendererBase;

        public RenderComponent(MadRendererBase MadRendererBase, string CodeString)
        {
            this.MadRendererBase = MadRendererBase;
            this.CodeString = CodeString;
        }

        /// <summary>
        /// Forwarded on every access, so it follows whatever device manager the renderer currently
        /// holds.
        /// </summary>
        internal DeviceManager.DeviceManager DeviceManager { get { return MadRendererBase.DeviceManager; } }

        /// <summary>
        /// Returns the renderer's texture handle; the overloads differ only in passing a clear
        /// colour or multisample settings.
        /// </summary>
        internal int CreateRenderTargetTexture(string UniqueName, int Width, int Height,
            int MipLevels, SurfaceFormat Format)
        {
            return MadRendererBase.CreateRenderTargetTexture(UniqueName, Width, Height, MipLevels, Format);
        }
        internal int CreateRenderTargetTexture(string UniqueName, int Width, int Height, 
            int MipLevels, SurfaceFormat Format, ColorClass ClearColor)
        {
            return MadRendererBase.CreateRenderTargetTexture(UniqueName, Width, Height, MipLevels, Format, ClearColor);
        }
        internal int CreateRenderTargetTexture(string UniqueName, int Width, int Height,
            int MipLevels, SurfaceFormat Format, ColorClass ClearColor, MultiSampleType MultiSampleType, int MultiSampleQuality)
        {
            return MadRendererBase.CreateRenderTargetTexture(UniqueName, Width, Height,
                MipLevels, Format, ClearColor, MultiSampleType, MultiSampleQuality);
        }

        /// <summary>
        /// Creates the pass's resources; Resize and OnReset assume it has already run.
        /// </summary>
        public abstract void Initialize(SizeClass Size);
        public abstract void Resize(SizeClass Size);
        public abstract void OnReset();
    }
}
