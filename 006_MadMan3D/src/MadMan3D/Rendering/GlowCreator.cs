/*
 * Builds a glow image from a finished scene at reduced resolution. Initialize allocates four
 * render targets sized at the screen size divided by GlowTextureSizeDiv and sets up two
 * full-screen-quad shaders. Each Render call then runs three passes: glow extraction into
 * GlowTexture, a first blur into GlowBlurTexture0, and a second blur into GlowBlurTexture. The
 * second blur can blend with the previous frame's result, kept in LastGlowBlurTexture by swapping
 * the two handles every frame. OnReset pushes the target dimensions into both effects and restarts
 * that history, and Initialize calls it, so Initialize must run before Render.
 */
using Microsoft.Xna.Framework;
using MadMan3D.Definitions;
using Base3DWrappers;
using MadMan3D.Definitions.MadCamera;
using MadMan3D.Definitions.MadMesh;
using MadMan3D.Definitions.MadShaders;
using CullMode = MadMan3D.Definitions.MadShaders.CullMode;
using MadMan3D.Definitions.MadLights;
using MadMan3D.Rendering.DeviceManager.MadTextureManager;
using Microsoft.Xna.Framework.Graphics;


namespace MadMan3D.Rendering
{
    public class GlowCreator : RenderComponent
    {
        /// <summary>
        /// Shared by every instance. The second blur pass sends this value to the GlowBlur effect
        /// only once a previous frame exists; otherwise it sends -1.
        /// </summary>
        public static float BlendWithLastPerSec = 4.3f;


        /// <summary>
        /// Chooses the surface format for all four glow targets (see GlowTargetFormat).
        /// </summary>
        bool UseLogLuv;

        /// <summary>
        /// Divides the screen size with integer division and must be nonzero. For example, 1366x768
        /// with a divisor of 4 gives 341x192.
        /// </summary>
        int GlowTextureSizeDiv;

        /// <summary>
        /// Texture-manager handles stay -1 until Initialize creates the targets. GlowTexture
        /// receives the glow pass, and GlowBlurTexture0 receives the first blur.
        /// </summary>
        public int GlowTexture = -1;
        public int GlowBlurTexture0 = -1;

        /// <summary>
        /// These two handles are swapped each frame after the first. After Render, GlowBlurTexture
        /// holds this frame's final glow and LastGlowBlurTexture holds the one before it.
        /// </summary>
        public int GlowBlurTexture = -1;
        public int LastGlowBlurTexture = -1;

        ShaderInfo GlowShader;
        ShaderInfo GlowBlurShader;

        SizeClass GlowTextureSize;

        /// <summary>
        /// False after OnReset. The first second-blur pass sets it to true, and from then on the
        /// history targets are swapped and blended.
        /// </summary>
        bool GlowTextureInitialized;

        public GlowCreator(MadRendererBase MadRendererBase, int GlowTextureSizeDiv, 
                            string CodeString, bool UseLogLuv)
            : base(MadRendererBase, CodeString)
        {
            this.GlowTextureSizeDiv = GlowTextureSizeDiv;
            this.UseLogLuv = UseLogLuv;
        }

        /// <summary>
        /// LogLuv output goes to plain 8-bit Color; otherwise the targets use Rgba1010102.
        /// </summary>
        SurfaceFormat GlowTargetFormat
        {
            get
            {
                if (UseLogLuv)
                    return SurfaceFormat.Color;
                else
                    return SurfaceFormat.Rgba1010102;
            }
        }

        /// <summary>
        /// Looks up the handle in the texture manager on every access and casts it to
        /// MadRenderTarget, so the handle must come from CreateRenderTargetTexture.
        /// </summary>
        RenderTarget2D GlowTarget
        {
            get
            {
                return ((MadRenderTarget)DeviceManager.TextureManager[GlowTexture]).RenderTarget;
            }
        }

        RenderTarget2D GlowBlurTarget0
        {
            get
            {
                return ((MadRenderTarget)DeviceManager.TextureManager[GlowBlurTexture0]).RenderTarget;
            }
        }

        /// <summary>
        /// Follows the current GlowBlurTexture handle, so after a swap it returns the other buffer
        /// of the pair.
        /// </summary>
        RenderTarget2D GlowBlurTarget
        {
            get
            {
                return ((MadRenderTarget)DeviceManager.TextureManager[GlowBlurTexture]).RenderTarget;
            }
        }

        public override void Initialize(SizeClass Size)
        {
            // Same size formula as in Resize; OnReset later reads this size for the effect
            // dimensions.
            GlowTextureSize = new SizeClass(Size.Width / GlowTextureSizeDiv, Size.Height / GlowTextureSizeDiv);

            GlowTexture = CreateRenderTargetTexture("_GlowTexture_" + CodeString,
                                                    GlowTextureSize.Width, GlowTextureSize.Height,
                                                    1, GlowTargetFormat);
            GlowBlurTexture0 = CreateRenderTargetTexture("_GlowBlurTexture0_" + CodeString,
                                                    GlowTextureSize.Width, GlowTextureSize.Height,
                                                    1, GlowTargetFormat);

            // The two swappable history targets get BlackColor_LOGLUV as an extra creation
            // argument; the first two targets do not.
            GlowBlurTexture = CreateRenderTargetTexture("_GlowBlurTexture1_" + CodeString,
                                                    GlowTextureSize.Width, GlowTextureSize.Height,
                                                    1, GlowTargetFormat, MadRendererBase.BlackColor_LOGLUV);
            LastGlowBlurTexture = CreateRenderTargetTexture("_GlowBlurTexture2_" + CodeString,
                                                    GlowTextureSize.Width, GlowTextureSize.Height,
                                                    1, GlowTargetFormat, MadRendererBase.BlackColor_LOGLUV);

            // Both shaders draw a full-screen quad with no culling, no lighting and no depth test,
            // so only the target contents matter.
            GlowShader = new ShaderInfo();
            GlowShader.CullMode = CullMode.None;
            GlowShader.Effect = StandardShaders.Glow;
            GlowShader.LightingOn = false;
            GlowShader.MeshPrimitive = MadPrimitives.PrimFullScreenQuadXZ;
            GlowShader.ZBuffer = ZBuffer.IgnoreZBuffer;
            GlowShader.Initialize(MadRendererBase);

            GlowBlurShader = new ShaderInfo();
            GlowBlurShader.CullMode = CullMode.None;
            GlowBlurShader.Effect = StandardShaders.GlowBlur;
            GlowBlurShader.LightingOn = false;
            GlowBlurShader.MeshPrimitive = MadPrimitives.PrimFullScreenQuadXZ;
            GlowBlurShader.ZBuffer = ZBuffer.IgnoreZBuffer;
            GlowBlurShader.Initialize(MadRendererBase);
            // Pushes the new dimensions into both effects and resets the blend history.
            OnReset();
        }

        /// <summary>
        /// Resizes the four targets in place, so the handles stay valid. The effect dimensions are
        /// not updated here; they change only when OnReset runs.
        /// </summary>
        public override void Resize(SizeClass Size)
        {
            GlowTextureSize = new SizeClass(Size.Width / GlowTextureSizeDiv, Size.Height / GlowTextureSizeDiv);

            DeviceManager.TextureManager.Resize(GlowTexture, DeviceManager.Device,
                 GlowTextureSize.Width, GlowTextureSize.Height);
            DeviceManager.TextureManager.Resize(GlowBlurTexture0, DeviceManager.Device,
                 GlowTextureSize.Width, GlowTextureSize.Height);
            DeviceManager.TextureManager.Resize(GlowBlurTexture, DeviceManager.Device,
                 GlowTextureSize.Width, GlowTextureSize.Height);
            DeviceManager.TextureManager.Resize(LastGlowBlurTexture, DeviceManager.Device,
                 GlowTextureSize.Width, GlowTextureSize.Height);
        }

        public override void OnReset()
        {
            // The glow effect writes at glow-target size. The blur effect reads and writes at that
            // same size, so its source and destination dimensions are equal.
            DestDimensions.SetValue(GlowTextureSize.Width, GlowTextureSize.Height);
            DeviceManager.EffectManager[GlowShader.EffectID].SetValue("DestDimensions", DestDimensions);

            SourceDimensions.SetValue(GlowTextureSize.Width, GlowTextureSize.Height);
            DeviceManager.EffectManager[GlowBlurShader.EffectID].SetValue("SourceDimensions", SourceDimensions);

            DestDimensions.SetValue(GlowTextureSize.Width, GlowTextureSize.Height);
            DeviceManager.EffectManager[GlowBlurShader.EffectID].SetValue("DestDimensions", DestDimensions);


            // These flags are raised here and lowered after each draw in RenderGlow and
            // RenderGlowBlur, so only the first draw after a reset has them set.
            GlowShader.WorldUpdate = true;
            GlowShader.TextureUpdate = true;
            GlowShader.AlphaUpdate = true;

            GlowBlurShader.WorldUpdate = true;
            GlowBlurShader.TextureUpdate = true;
            GlowBlurShader.AlphaUpdate = true;

            // Restarting the history stops the next frame from blending with stale content or
            // swapping before a current result exists.
            GlowTextureInitialized = false;
        }

        /// <summary>
        /// Both arguments are texture-manager handles. Each of the three passes binds only slot 0
        /// and clears slots 1–3, so no earlier multiple-render-target binding receives output.
        /// </summary>
        public void Render(int SceneTexture, int FinalLuminanceTexture)
        {
            //Glow
            DeviceManager.Device.SetRenderTarget(0, GlowTarget);
            DeviceManager.Device.SetRenderTarget(1, null);
            DeviceManager.Device.SetRenderTarget(2, null);
            DeviceManager.Device.SetRenderTarget(3, null);

            DeviceManager.BeginScene();
            DeviceManager.ClearTargetAndZBuffer(MadRendererBase.BlackColor_LOGLUV, 1);

            // The scene and luminance textures must be bound before RenderGlow draws, because the
            // glow pass reads both.
            DeviceManager.EffectManager[GlowShader.EffectID].SetValue("FinalSceneTexture",
                            MadRendererBase.QuickTex(SceneTexture));
            DeviceManager.EffectManager[GlowShader.EffectID].SetValue("FinalLuminanceTexture",
                            MadRendererBase.QuickTex(FinalLuminanceTexture));

            RenderGlow();
            // Active effects are ended before EndScene in each of the three passes.
            MadRendererBase.EndActiveEffects();

            DeviceManager.EndScene();

            //Glow Blur 0
            DeviceManager.Device.SetRenderTarget(0, GlowBlurTarget0);
            DeviceManager.Device.SetRenderTarget(1, null);
            DeviceManager.Device.SetRenderTarget(2, null);
            DeviceManager.Device.SetRenderTarget(3, null);

            DeviceManager.BeginScene();
            DeviceManager.ClearTargetAndZBuffer(MadRendererBase.BlackColor_LOGLUV, 1);

            // Pass 0 may swap the history handles, and the swap must happen before GlowBlurTarget
            // is read for the next pass so that pass writes into the other buffer.
            RenderGlowBlur(0);

            MadRendererBase.EndActiveEffects();
            DeviceManager.EndScene();


            //Glow Blur 1
            DeviceManager.Device.SetRenderTarget(0, GlowBlurTarget);
            DeviceManager.Device.SetRenderTarget(1, null);
            DeviceManager.Device.SetRenderTarget(2, null);
            DeviceManager.Device.SetRenderTarget(3, null);

            DeviceManager.BeginScene();
            DeviceManager.ClearTargetAndZBuffer(MadRendererBase.BlackColor_LOGLUV, 1);

            // Writes the final glow into whichever buffer GlowBlurTexture currently names.
            RenderGlowBlur(1);

            MadRendererBase.EndActiveEffects();
            DeviceManager.EndScene();
        }

        private void RenderGlow()
        {
            MadRendererBase.PostProcessRender(GlowShader, MadRendererBase.FullScreenRenderWorld);
            GlowShader.WorldUpdate = false;
            GlowShader.TextureUpdate = false;
            GlowShader.AlphaUpdate = false;
        }

        /// <summary>
        /// Exchanges the current and previous blur handles so that last frame's result becomes
        /// LastGlowBlurTexture instead of being overwritten.
        /// </summary>
        void GlowTextureSwitch()
        {
            int Temp = GlowBlurTexture;
            GlowBlurTexture = LastGlowBlurTexture;
            LastGlowBlurTexture = Temp;
        }

        /// <summary>
        /// Trace after a reset: in frame 1, step 0 does not swap and blurs GlowTexture into
        /// GlowBlurTexture0, then step 1 sends -1, writes buffer A and sets the flag. In frame 2,
        /// step 0 swaps so the current buffer is B and the last is A, and step 1 blends with A
        /// while writing B. Frame 3 swaps back.
        /// </summary>
        private void RenderGlowBlur(int step)
        {
            if (step == 0)
            {
                if(GlowTextureInitialized)
                {
                    GlowTextureSwitch();
                }
                GlowBlurShader.Pass = 0;
                DeviceManager.EffectManager[GlowBlurShader.EffectID].SetValue("GlowTexture",
                            MadRendererBase.QuickTex(GlowTexture));
                // Pass 0 never blends with history, so -1 is always sent here.
                DeviceManager.EffectManager[GlowBlurShader.EffectID].SetValue("BlendWithLastPerSec",
                                                                                              -1f);

                MadRendererBase.PostProcessRender(GlowBlurShader, MadRendererBase.FullScreenRenderWorld);
            }
            else
            {
                GlowBlurShader.Pass = 1;

                DeviceManager.EffectManager[GlowBlurShader.EffectID].SetValue("GlowTexture",
                            MadRendererBase.QuickTex(GlowBlurTexture0));
                if (GlowTextureInitialized)
                {
                    DeviceManager.EffectManager[GlowBlurShader.EffectID].SetValue("BlendWithLastPerSec",
                                                                                    BlendWithLastPerSec);

                    // The previous result is passed as the manager's Texture rather than through
                    // QuickTex.
                    DeviceManager.EffectManager[GlowBlurShader.EffectID].SetValue("LastGlowTexture",
                                                    DeviceManager.TextureManager[LastGlowBlurTexture].Texture);
                }
                else
                {
                    // There is no previous frame yet, so blending is turned off with -1 and later
                    // frames are allowed to blend.
                    DeviceManager.EffectManager[GlowBlurShader.EffectID].SetValue("BlendWithLastPerSec",
                                                                                  -1f);
                    GlowTextureInitialized = true;
                }

                MadRendererBase.PostProcessRender(GlowBlurShader, MadRendererBase.FullScreenRenderWorld);

            }

            // Both steps lower the update flags after drawing; OnReset raises them again.
            GlowBlurShader.WorldUpdate = false;
            GlowBlurShader.TextureUpdate = false;
            GlowBlurShader.AlphaUpdate = false;
        }

     }
}
