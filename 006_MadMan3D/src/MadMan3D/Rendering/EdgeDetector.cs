/*
 * Renders an edge mask into a render target the size of the view by drawing one full-screen quad
 * with the standard edge-detect effect. Initialize must run first: it creates the target and
 * configures the shader, and Render then binds that target, passes in whichever extras, position
 * and normal textures it is given, and draws. OnReset sets the shader's three update flags, and
 * each draw clears them, so they are true only for the first draw after initialization or a reset.
 */
using Base3DWrappers;
using MadMan3D.Definitions;
using Microsoft.Xna.Framework.Graphics;
using MadMan3D.Definitions.MadShaders;
using MadShaders = MadMan3D.Definitions.MadShaders;
using MadMesh = MadMan3D.Definitions.MadMesh;


namespace MadMan3D.Rendering
{
    public class EdgeDetector : RenderComponent
    {
        /// <summary>
        /// Single 8-bit-per-channel colour target used for the edge output.
        /// </summary>
        private const SurfaceFormat EdgeDetectTargetFormat = SurfaceFormat.Color;

        private MadShaders.ShaderInfo EdgeDetectShader;

        /// <summary>
        /// Public fields are read at every DetectEdges call, so a change applies from the next
        /// Render onward.
        /// </summary>
        public float DepthEdgeThreshold = 0.1f;
        public float NormalEdgeThreshold = 0.5f;

        /// <summary>
        /// Texture-manager handle for the output; stays -1 until Initialize creates the target.
        /// </summary>
        public int EdgeDetectTexture = -1;
        /// <summary>
        /// Looks up the handle on each access and casts it to a render target, so it only works
        /// after Initialize has replaced the -1 handle.
        /// </summary>
        private RenderTarget2D EdgeDetectTarget { get { return ((Rendering.DeviceManager.MadTextureManager.MadRenderTarget)DeviceManager.TextureManager[EdgeDetectTexture]).RenderTarget; } }

        //Constructor + Initialization & Data Methods //
        public EdgeDetector(MadRendererBase MadRendererBase, string CodeString) :
            base(MadRendererBase, CodeString) { }
        public override void Initialize(SizeClass Size)
        {
            // CodeString is part of the unique name so several detectors can each own their own
            // target.
            EdgeDetectTexture = CreateRenderTargetTexture("_EdgeDetectTexture_" + CodeString, Size.Width, Size.Height, 1, EdgeDetectTargetFormat);

            EdgeDetectShader = new MadShaders.ShaderInfo();
            EdgeDetectShader.CullMode = MadShaders.CullMode.CullNone;
            EdgeDetectShader.Effect = MadShaders.StandardShaders.EdgeDetect;
            EdgeDetectShader.LightingOn = false;
            EdgeDetectShader.MaterialStruct.Diffuse.SetAs_White();
            EdgeDetectShader.MeshPrimitive = MadMesh.MadPrimitives.FullScreenQuad;
            EdgeDetectShader.ZBuffer = MadShaders.ZBuffer.Off;
            EdgeDetectShader.Initialize(MadRendererBase);

            // Sets the update flags so the first draw after initialization runs with them true.
            OnReset();
        }
        public override void Resize(SizeClass Size) { DeviceManager.TextureManager.Resize(EdgeDetectTexture, DeviceManager.Device, Size.Width, Size.Height); }
        public override void OnReset()
        {
            EdgeDetectShader.WorldUpdate = true;
            EdgeDetectShader.TextureUpdate = true;
            EdgeDetectShader.AlphaUpdate = true;
        }


        //Rendering and other Methods
        public void Render(int ExtrasTexture, int PositionTexture, int NormalTexture)
        {
            // Slots 1 to 3 are unbound so only the edge target receives output from this pass.
            DeviceManager.Device.SetRenderTarget(0, EdgeDetectTarget);
            DeviceManager.Device.SetRenderTarget(1, null);
            DeviceManager.Device.SetRenderTarget(2, null);
            DeviceManager.Device.SetRenderTarget(3, null);

            DeviceManager.BeginScene();
            DeviceManager.ClearTargetAndZBuffer(MadRendererBase.BlackColor, 1);

            // A negative handle means the caller has no such texture, and that effect parameter is
            // then not set on this call.
            if (ExtrasTexture >= 0) DeviceManager.EffectManager[EdgeDetectShader.EffectID].SetValue("ExtrasTexture", MadRendererBase.QuickTex(ExtrasTexture));
            if (PositionTexture >= 0) DeviceManager.EffectManager[EdgeDetectShader.EffectID].SetValue("PositionTexture", MadRendererBase.QuickTex(PositionTexture));
            if (NormalTexture >= 0) DeviceManager.EffectManager[EdgeDetectShader.EffectID].SetValue("NormalTexture", MadRendererBase.QuickTex(NormalTexture));

            // The threshold values are uploaded inside DetectEdges, right before the quad is
            // drawn.
            DetectEdges();
            MadRendererBase.EndActiveEffects();
            DeviceManager.EndScene();
        }

        private void DetectEdges()
        {
            DeviceManager.EffectManager[EdgeDetectShader.EffectID].SetValue("DepthEdgeThreshold", DepthEdgeThreshold);
            DeviceManager.EffectManager[EdgeDetectShader.EffectID].SetValue("NormalEdgeThreshold", NormalEdgeThreshold);

            MadRendererBase.PostProcessRender(EdgeDetectShader, MadRendererBase.FullScreenRenderWorld);

            // Cleared after the draw, so later frames run with the flags false until OnReset sets
            // them again.
            EdgeDetectShader.WorldUpdate = false;
            EdgeDetectShader.TextureUpdate = false;
            EdgeDetectShader.AlphaUpdate = false;
        }
    }
}
