/*
 * Wraps an XNA GraphicsDevice and turns the engine's own types (colors, sizes, planes, cull modes)
 * into device render-state calls for clearing, viewport, culling, depth, blending, alpha test,
 * fill mode, clip planes and render targets. The constructor records the back-buffer size and
 * content root, then builds four resource managers rooted in subfolders of that root. It calls
 * their reset hook at once so they load against the device. The managers share one array, so
 * device-lost, reset, dispose and disposal-check calls reach all four in the same order. Setting
 * Resolution resets the device and then runs that reset pass again.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

using MadMan3D.Rendering.DeviceManager.MadEffectManager;
using MadMan3D.Rendering.DeviceManager.MadMeshManager;
using MadMan3D.Rendering.DeviceManager.MadTextureManager;
using MadMan3D.Rendering.DeviceManager.MadRTSManager;

using Base3DWrappers;

using MadMan3D.Definitions;
using MadMan3D.Definitions.MadShaders;
using MadMan3D.Definitions.MadFog;

using CullMode = MadMan3D.Definitions.MadShaders.CullMode;

namespace MadMan3D.Rendering.DeviceManager
{
    class DeviceManager
    {
        public GraphicsDevice Device;
        SizeClass resolution;

        string ContentDirectory;
        BinaryContentLoaderInterface BinaryContentLoader;

        /// <summary>
        /// Only supplies the color argument to ClearZBuffer, where the target is not cleared, so
        /// its value has no visible effect.
        /// </summary>
        ColorClass tempColor = ColorClass.CreateAs_Black();

        /// <summary>
        /// Always reports false.
        /// </summary>
        public bool DeviceIsLost
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// changes between 1 and 0
        /// </summary>
        public bool MultiSampling
        {
            get { return Device.RenderState.MultiSampleAntiAlias; }
            set { Device.RenderState.MultiSampleAntiAlias = value; }
        }
        
        public MadMan3D.Rendering.DeviceManager.MadEffectManager.EffectManager EffectManager;
        public MadMan3D.Rendering.DeviceManager.MadMeshManager.MeshManager MeshManager;
        public MadMan3D.Rendering.DeviceManager.MadTextureManager.TextureManager TextureManager;
        public MadMan3D.Rendering.DeviceManager.MadRTSManager.RTSManager RTSManager;

        /// <summary>
        /// Holds effects, meshes, textures and RTS in that order, and every SubManagement_ loop
        /// follows that order. It is null until SubManagement_Initialize runs, which the
        /// constructor does.
        /// </summary>
        Mad3DCollection[] SubManagerList;

        /// <summary>
        /// ContentDirectory must be set before this runs, because each manager's folder is combined
        /// from it; a root of "Content" gives "Content\Effects" for effects. FilesFromFolder
        /// reaches only the TextureManager. The stored loader is reused by every later
        /// SubManagement_OnDeviceReset.
        /// </summary>
        void SubManagement_Initialize(BinaryContentLoaderInterface BinaryContentLoader, bool FilesFromFolder)
        {
            this.BinaryContentLoader = BinaryContentLoader;

            EffectManager = new MadEffectManager.EffectManager(System.IO.Path.Combine(ContentDirectory, "Effects"));
            MeshManager = new MeshManager(System.IO.Path.Combine(ContentDirectory, "Meshes"));
            TextureManager = new TextureManager(System.IO.Path.Combine(ContentDirectory, "Textures"), FilesFromFolder);
            RTSManager = new MadRTSManager.RTSManager();
            

            SubManagerList = new Mad3DCollection[] { EffectManager, MeshManager,TextureManager, RTSManager};
        }

        public void SubManagement_DeviceLost()
        {
            foreach (Mad3DCollection col in SubManagerList)
                col.OnDeviceLost();
        }

        /// <summary>
        /// Hands each manager the current Device and the loader stored at initialization. The
        /// constructor calls this, and so does the Resolution setter after a successful
        /// Device.Reset.
        /// </summary>
        public void SubManagement_OnDeviceReset()
        {
            foreach (Mad3DCollection col in SubManagerList)
                col.OnDeviceReset(Device, BinaryContentLoader);
        }

        public void SubManagement_Dispose()
        {
            foreach (Mad3DCollection col in SubManagerList)
                col.Dispose();
        }

        /// <summary>
        /// Each manager applies its own check with no keep lists.
        /// </summary>
        public void SubManagement_DisposalCheck()
        {
            foreach (Mad3DCollection col in SubManagerList)
                col.DisposalCheck();
        }

        /// <summary>
        /// Only meshes and textures are checked here; effects and RTS are left alone. Each array is
        /// copied into a new List, so a null array throws ArgumentNullException before any check
        /// runs.
        /// </summary>
        public void SubManagement_DisposalCheck(string[] Keep_Meshes, string[] Keep_StandardTextures, string[] Keep_FurTextures, string[] Keep_CubeTextures)
        {
            MeshManager.DisposalCheck(new List<string>(Keep_Meshes));
            TextureManager.DisposalCheck(new List<string>(Keep_StandardTextures), new List<string>(Keep_FurTextures), new List<string>(Keep_CubeTextures));
        }

        /// <summary>
        /// The order matters. Resolution and ContentDirectory must be read first, then the managers
        /// are created, then the reset hook loads their resources on this device.
        /// </summary>
        public DeviceManager(GraphicsDevice GraphicsDevice, BinaryContentLoaderInterface BinaryContentLoader, bool FilesFromFolder)
        {
            Device = GraphicsDevice;

            resolution = new SizeClass(GraphicsDevice.PresentationParameters.BackBufferWidth, GraphicsDevice.PresentationParameters.BackBufferHeight);

            ContentDirectory = BinaryContentLoader.RootDirectory;

            SubManagement_Initialize(BinaryContentLoader, FilesFromFolder);
            SubManagement_OnDeviceReset();
        }
        #region"misc"
        /// <summary>
        /// Divides the long side by the short side, so the result is always at least 1 and ignores
        /// orientation: 1280x720 and 720x1280 both give about 1.778. Each side is clamped to 1
        /// first to avoid division by zero; a 0x600 buffer gives 600.
        /// </summary>
        public float AspectRatio
        {
            get
            {
                float width = (float)Device.PresentationParameters.BackBufferWidth;
                float height = (float)Device.PresentationParameters.BackBufferHeight;

                if (width < 1) width = 1;
                if (height < 1) height = 1;

                return (Math.Max(width, height)/Math.Min(width, height));
            }
        }

        /// <summary>
        /// Empty, as is EndScene; callers can bracket a frame with them without any device effect.
        /// </summary>
        public void BeginScene()
        {
        }

        public void EndScene()
        {
        }

        #region"clear"
        public void ClearTarget(ColorClass ClearColor)
        {

            // Only the Target flag is set, so the depth and stencil arguments are not applied.
            Device.Clear(ClearOptions.Target, ClearColor.BaseColor, 1.0f, 0);
        }

        /// <summary>
        /// Value is an int cast to float, so only whole numbers can be requested; in the 0 to 1
        /// depth range, 1 clears to the far plane and 0 to the near plane.
        /// </summary>
        public void ClearZBuffer(int Value)
        {
            Device.Clear(ClearOptions.DepthBuffer, tempColor.BaseColor, (float)Value, 0);
        }

        public void ClearTargetAndZBuffer(ColorClass ClearColor, int Value)
        {
            Device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, ClearColor.BaseColor , (float)Value, 0);
        }
        #endregion
        #region"viewport"
        /// <summary>
        /// Builds a fresh Viewport each call, with the depth range fixed at 0 to 1 whatever was set
        /// before.
        /// </summary>
        public void SetViewPort(PointClass Location, SizeClass Size)
        {
            Viewport viewport = new Viewport();

            viewport.X = Location.X;
            viewport.Y = Location.Y;
            viewport.Width = Size.Width;
            viewport.Height = Size.Height;
            viewport.MinDepth = 0.0f;
            viewport.MaxDepth = 1.0f;

            Device.Viewport = viewport;
        }
        #endregion
        #region"cull"
        public CullMode CullingMode
        {
            get 
            {
                // Translates the XNA cull mode to the engine enum and throws on any value outside
                // the three mapped ones.
                switch(Device.RenderState.CullMode)
                {
                    case Microsoft.Xna.Framework.Graphics.CullMode.CullClockwiseFace:
                        return CullMode.CullClockwiseFace;
                    case Microsoft.Xna.Framework.Graphics.CullMode.CullCounterClockwiseFace:
                        return CullMode.CullCounterClockwiseFace;
                    case Microsoft.Xna.Framework.Graphics.CullMode.None:
                        return CullMode.NoCulling;
                    default:
                        throw new Exception("device manager scdh7");
                }
            }
            set 
            { 
            // Maps the engine enum back to XNA; any value outside the three cases throws.
            switch(value)
            {
                case CullMode.NoCulling:
                    Device.RenderState.CullMode = Microsoft.Xna.Framework.Graphics.CullMode.None;
                    break;
                case CullMode.CullClockwiseFace:
                    Device.RenderState.CullMode = Microsoft.Xna.Framework.Graphics.CullMode.CullClockwiseFace;
                    break;
                case CullMode.CullCounterClockwiseFace:
                    Device.RenderState.CullMode = Microsoft.Xna.Framework.Graphics.CullMode.CullCounterClockwiseFace;
                    break;
                default:
                    throw new Exception("device manager logic error szdoifj09");
            }
            }
        }
        #endregion
        #region"z buffer"
        public bool ZBufferEnable
        {
            get { return Device.RenderState.DepthBufferEnable; }
            set { Device.RenderState.DepthBufferEnable = value; }
        }

        /// <summary>
        /// Models depth reads through the compare function rather than a separate flag. The getter
        /// reports true for any function other than Always, including Never or Greater. The setter
        /// enables with LessEqual, not with whatever function was set before.
        /// </summary>
        public bool ZBufferReadEnable
        {
            get { return Device.RenderState.DepthBufferFunction != CompareFunction.Always; }
            set { if (value) Device.RenderState.DepthBufferFunction = CompareFunction.LessEqual; else Device.RenderState.DepthBufferFunction = CompareFunction.Always; }
        }

        public bool ZBufferWriteEnable
        {
            get { return Device.RenderState.DepthBufferWriteEnable; }
            set { Device.RenderState.DepthBufferWriteEnable = value; }
        }
        #endregion
        #region"alpha blend"
        public void AlphaBlendEnable()
        {
            AlphaBlendEnable(Blend.SourceAlpha, Blend.InverseSourceAlpha);
        }

        /// <summary>
        /// One/One adds source to destination, so overlapping draws brighten.
        /// </summary>
        public void AlphaBlendEnable_ONEONE()
        {
            AlphaBlendEnable(Blend.One, Blend.One);
        }

        /// <summary>
        /// Uses the same SourceAlpha/InverseSourceAlpha pair as AlphaBlendEnable().
        /// </summary>
        public void AlphaBlendEnable_AVERAGE()
        {
            AlphaBlendEnable(Blend.SourceAlpha, Blend.InverseSourceAlpha);
        }

        public void AlphaBlendEnable(Blend sourceBlend, Blend destBlend)
        {
            Device.RenderState.AlphaBlendEnable = true;
            Device.RenderState.SourceBlend = sourceBlend;
            Device.RenderState.DestinationBlend = destBlend;
        }

        public void AlphaBlendDisable()
        {
            Device.RenderState.AlphaBlendEnable = false;
        }
        #endregion
        #region"wireframe"
        /// <summary>
        /// The getter returns this cached field, not the device's FillMode, so it only reflects
        /// changes made through WireFrameRendering. The setter skips the device write when the
        /// value is unchanged.
        /// </summary>
        bool WireFrameOn = false;
        public bool WireFrameRendering
        {
            get { return WireFrameOn; }
            set
            {
                if (value == WireFrameOn) return;

                WireFrameOn = value;

                if (WireFrameOn) Device.RenderState.FillMode = FillMode.WireFrame;
                else Device.RenderState.FillMode = FillMode.Solid;
            }
        }
        #endregion

        public void AlphaTestEnable(int reference_alpha)
        {
            // Greater keeps a pixel only if its alpha exceeds the reference; with 128, alphas 129
            // to 255 pass.
            AlphaTestEnable(CompareFunction.Greater, reference_alpha);
        }

        public void AlphaTestEnable(CompareFunction compare, int reference_alpha)
        {
            Device.RenderState.AlphaTestEnable = true;
            Device.RenderState.AlphaFunction = compare;
            Device.RenderState.ReferenceAlpha = reference_alpha;
        }

        public void AlphaTestDisable()
        {
            Device.RenderState.AlphaTestEnable = false;
        }
        
        public SizeClass Resolution
        {
            get { return resolution; }
            set
            {
                // Returns early when SizeClass's == operator reports the sizes equal.
                if (resolution == value)return;

                System.Console.WriteLine("Resetting Device...");

                Device.PresentationParameters.BackBufferHeight = value.Height;
                Device.PresentationParameters.BackBufferWidth = value.Width;

                // Resets with the edited presentation parameters. A status other than Normal
                // throws before the managers are reset or the cached size changes, so after a
                // failure Resolution still reports the old size.
                Device.Reset(Device.PresentationParameters);

                if (Device.GraphicsDeviceStatus != GraphicsDeviceStatus.Normal)
                    throw new Exception("Device Not Reset : " + Device.GraphicsDeviceStatus.ToString());

                SubManagement_OnDeviceReset();
                resolution = value;

                System.Console.WriteLine("Device Reset");
            }
        }
        #region"clip plane"
        /// <summary>
        /// Returns the lowest index in the scanned range whose plane is disabled, or -1 when none
        /// is free. Callers must check for -1, because EnableClipPlane and DisableClipPlane index
        /// ClipPlanes directly.
        /// </summary>
        public int GetFreeClipIndex()
        {
            for (int i = 0; i < Device.GraphicsDeviceCapabilities.MaxUserClipPlanes - 1; i++)
            {
                if (!Device.ClipPlanes[i].IsEnabled)return i;
            }

            return -1;
        }

        public void EnableClipPlane(int Index, PlaneClass ClipPlane)
        {
            // The plane is set before it is enabled, so it never turns on with stale coefficients.
            Device.ClipPlanes[Index].Plane = ClipPlane.BasePlane;
            Device.ClipPlanes[Index].IsEnabled = true;
        }

        public void DisableClipPlane(int Index)
        {
            Device.ClipPlanes[Index].IsEnabled = false;
        }
        #endregion
        #region"render target"
        public RenderTarget2D SwapRenderTarget(RenderTarget2D renderTarget2D)
        {
            // Returns the previous slot-0 target so the caller can pass it back later to restore
            // it. The cast throws InvalidCastException if that target is not a RenderTarget2D.
            RenderTarget2D OldRenderTarget = (RenderTarget2D)(Device.GetRenderTarget(0));
            Device.SetRenderTarget(0, renderTarget2D);

            return OldRenderTarget;
        }

        public DepthStencilBuffer SwapDepthStencilBuffer(DepthStencilBuffer depthStencilBuffer)
        {
            // Same swap pattern for depth-stencil: keep the returned buffer and pass it back to
            // restore.
            DepthStencilBuffer previousDepthStencil = Device.DepthStencilBuffer;
            Device.DepthStencilBuffer = depthStencilBuffer;
            return previousDepthStencil;
        }
        #endregion
        #region"Fog"
        /// <summary>
        /// The body is empty, so FogInfo has no effect on the device.
        /// </summary>
        public void SetFog(FogInfo FogInfo)
        {
        }
        #endregion
        #endregion
        #region"DEBUG"
        internal void DebugResetTest()
        {
            // Always throws when called.
            throw new Exception("The method or operation is not implemented.");
        }
        #endregion
    }
}
