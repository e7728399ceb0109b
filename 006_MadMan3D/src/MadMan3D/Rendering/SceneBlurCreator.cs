/*
 * Produces a blurred, downscaled copy of a scene texture in two full-screen passes with the
 * standard scene-blur effect. The first pass samples the full-size scene into an intermediate
 * target with XBlur set to true. The second pass samples that intermediate with XBlur set to
 * false, writing into SceneBlurTexture, which holds the result. Both targets are the scene size
 * divided by SceneBlurTextureSizeDiv. Initialize must run before Render, and Resize keeps the
 * stored sizes and both targets in step with the view.
 */
using Base3DWrappers;
using MadMan3D.Definitions;
using Microsoft.Xna.Framework.Graphics;
using MadMan3D.Definitions.MadShaders;
using MadShaders = MadMan3D.Definitions.MadShaders;
using MadMesh = MadMan3D.Definitions.MadMesh;

namespace MadMan3D.Rendering
{
    public class SceneBlurCreator : RenderComponent
    {
        /// <summary>
        /// Selects the target format and which clear colour constant is used.
        /// </summary>
        private bool LOGLUVMode;
        /// <summary>
        /// Integer divisor for the blur size; zero makes Initialize and Resize throw on division.
        /// </summary>
        private int SceneBlurTextureSizeDiv;
        private MadShaders.ShaderInfo SceneBlurShader;
        private SizeClass SceneBlurTextureSize;
        private SizeClass SceneTextureSize;

        /// <summary>
        /// Intermediate target written by the first pass and read by the second; -1 until
        /// Initialize.
        /// </summary>
        public int SceneBlurTexture0 = -1;
        /// <summary>
        /// Final blurred output that callers read; -1 until Initialize.
        /// </summary>
        public int SceneBlurTexture = -1;
        public SceneBlurCreator(MadRendererBase MadRendererBase, int SceneBlurTextureSizeDiv, string CodeString, bool LOGLUVMode) :
            base(MadRendererBase, CodeString) { this.SceneBlurTextureSizeDiv = SceneBlurTextureSizeDiv; this.LOGLUVMode = LOGLUVMode; }
        /// <summary>
        /// LOGLUV mode uses 8-bit Color; otherwise it uses Rgba1010102, with 10 bits for each
        /// colour channel.
        /// </summary>
        private SurfaceFormat SceneBlurTargetFormat { get { if (LOGLUVMode) { return SurfaceFormat.Color; } return SurfaceFormat.Rgba1010102; } }
        private RenderTarget2D SceneBlurTarget0 { get { return ((Rendering.DeviceManager.MadTextureManager.MadRenderTarget)DeviceManager.TextureManager[SceneBlurTexture0]).RenderTarget; } }
        private RenderTarget2D SceneBlurTarget { get { return ((Rendering.DeviceManager.MadTextureManager.MadRenderTarget)DeviceManager.TextureManager[SceneBlurTexture]).RenderTarget; } }

        //Initialization & Data Methods //
        public override void Initialize(SizeClass Size)
        {
            // Integer division truncates, so for example 1366 x 768 with a divisor of 4 gives 341
            // x 192.
            SceneBlurTextureSize = new SizeClass(Size.Width / SceneBlurTextureSizeDiv, Size.Height / SceneBlurTextureSizeDiv);
            SceneTextureSize = new SizeClass(Size.Width, Size.Height);

            // Both targets get the same size and format, and a null clear colour is passed.
            SceneBlurTexture0 = CreateRenderTargetTexture("_SceneBlurTexture0_"+CodeString, SceneBlurTextureSize.Width,
                SceneBlurTextureSize.Height, 1, SceneBlurTargetFormat, null);
            SceneBlurTexture = CreateRenderTargetTexture("_SceneBlurTexture1_" + CodeString, SceneBlurTextureSize.Width,
                SceneBlurTextureSize.Height, 1, SceneBlurTargetFormat, null);

            SceneBlurShader = new MadShaders.ShaderInfo();
            SceneBlurShader.CullMode = MadShaders.CullMode.CullNone;
            SceneBlurShader.Effect = MadShaders.StandardShaders.SceneBlur;
            SceneBlurShader.LightingOn = false;
            SceneBlurShader.MeshPrimitive = MadMesh.MadPrimitives.FullScreenQuad;
            SceneBlurShader.ZBuffer = MadShaders.ZBuffer.Off;
            SceneBlurShader.Initialize(MadRendererBase);

            OnReset();
        }
        public override void Resize(SizeClass Size)
        {
            // Recomputed here because Render reads these stored sizes to set the shader's
            // dimension parameters.
            SceneBlurTextureSize = new SizeClass(Size.Width / SceneBlurTextureSizeDiv, Size.Height / SceneBlurTextureSizeDiv);
            SceneTextureSize = new SizeClass(Size.Width, Size.Height);

            DeviceManager.TextureManager.Resize(SceneBlurTexture0, DeviceManager.Device,
                SceneBlurTextureSize.Width, SceneBlurTextureSize.Height);
            DeviceManager.TextureManager.Resize(SceneBlurTexture, DeviceManager.Device,
                SceneBlurTextureSize.Width, SceneBlurTextureSize.Height);
        }
        /// <summary>
        /// Sets the update flags so the next pass after a reset runs with them true.
        /// </summary>
        public override void OnReset()
        {
            SceneBlurShader.WorldUpdate = true;
            SceneBlurShader.TextureUpdate = true;
            SceneBlurShader.AlphaUpdate = true;
        }


        //Rendering and other Methods
        public void Render(int SceneTexture)
        {
            // First pass: the intermediate target is the only bound output.
            DeviceManager.Device.SetRenderTarget(0, SceneBlurTarget0);
            DeviceManager.Device.SetRenderTarget(1, null);
            DeviceManager.Device.SetRenderTarget(2, null);
            DeviceManager.Device.SetRenderTarget(3, null);

            DeviceManager.BeginScene();
            // Cleared to the LOGLUV black constant in both passes.
            DeviceManager.ClearTargetAndZBuffer(MadRendererBase.BlackColor_LOGLUV, 1);

            // Example: a 1280 x 720 scene with a divisor of 4 gives a destination of 320 x 180 and
            // a source of 1280 x 720 for this pass.
            DestDimensions.SetValue(SceneBlurTextureSize.Width, SceneBlurTextureSize.Height);
            DeviceManager.EffectManager[SceneBlurShader.EffectID].SetValue("DestDimensions", DestDimensions);
            SourceDimensions.SetValue(SceneTextureSize.Width, SceneTextureSize.Height);
            DeviceManager.EffectManager[SceneBlurShader.EffectID].SetValue("SourceDimensions", SourceDimensions);

            RenderSceneBlur(0, SceneTexture);
            MadRendererBase.EndActiveEffects();
            DeviceManager.EndScene();


            // Second pass: the final target is bound only after the first pass has ended, because
            // this pass reads the intermediate.
            DeviceManager.Device.SetRenderTarget(0, SceneBlurTarget);
            DeviceManager.Device.SetRenderTarget(1, null);
            DeviceManager.Device.SetRenderTarget(2, null);
            DeviceManager.Device.SetRenderTarget(3, null);

            DeviceManager.BeginScene();
            DeviceManager.ClearTargetAndZBuffer(MadRendererBase.BlackColor_LOGLUV, 1);

            // Only the source size changes, to the blur size, because the intermediate is the
            // input now. DestDimensions keeps the value set in the first pass.
            SourceDimensions.SetValue(SceneBlurTextureSize.Width, SceneBlurTextureSize.Height);
            DeviceManager.EffectManager[SceneBlurShader.EffectID].SetValue("SourceDimensions", SourceDimensions);

            RenderSceneBlur(1, SceneTexture);
            MadRendererBase.EndActiveEffects();
            DeviceManager.EndScene();
        }

        /// <summary>
        /// Step 0 reads the scene texture and any other step reads SceneBlurTexture0, so the calls
        /// must happen in the order 0 then 1.
        /// </summary>
        private void RenderSceneBlur(int step, int SceneTexture)
        {
            if (step == 0)
            {
                DeviceManager.EffectManager[SceneBlurShader.EffectID].SetValue("BlurTexture", MadRendererBase.QuickTex(SceneTexture));
                DeviceManager.EffectManager[SceneBlurShader.EffectID].SetValue("XBlur", true);
                MadRendererBase.PostProcessRender(SceneBlurShader, MadRendererBase.FullScreenRenderWorld);
            }
            else
            {
                DeviceManager.EffectManager[SceneBlurShader.EffectID].SetValue("BlurTexture", MadRendererBase.QuickTex(SceneBlurTexture0));
                DeviceManager.EffectManager[SceneBlurShader.EffectID].SetValue("XBlur", false);
                MadRendererBase.PostProcessRender(SceneBlurShader, MadRendererBase.FullScreenRenderWorld);
            }
            // Cleared after each pass, so the second pass of a frame already runs with the flags
            // false.
            SceneBlurShader.WorldUpdate = false;
            SceneBlurShader.TextureUpdate = false;
            SceneBlurShader.AlphaUpdate = false;
        }
    }
}
