/*
 * Draws one full-screen pass through the fog and blur redraw effect. The pass combines a scene
 * texture, a position texture and a blurred copy of the scene into a single result target.
 * Initialize builds the quad-based shader settings and then calls OnReset, which raises update
 * flags on both the renderer base and the shader. Render binds the target and the three textures.
 * RedrawWithDepthAndFog then uploads depth-blur settings when flagged, draws, and lowers the
 * shader's flags.
 */
using Base3DWrappers;
using MadMan3D.Definitions;
using MadMan3D.Definitions.MadShaders;
using CullMode = MadMan3D.Definitions.MadShaders.CullMode;
using MadMesh = MadMan3D.Definitions.MadMesh;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Utilities;

namespace MadMan3D.Rendering
{
    public class DepthNFogRenderer : RenderComponent
    {
        /// <summary>
        /// Created in Initialize and null before it, so OnReset and Render must not run before
        /// Initialize.
        /// </summary>
        ShaderInfo RedrawDepthFogShader;
        public DepthNFogRenderer(MadRendererBase MadRendererBase, string CodeString)
            : base(MadRendererBase, CodeString)
        {
        }

        public override void Initialize(SizeClass Size)
        {
            RedrawDepthFogShader = new ShaderInfo();
            RedrawDepthFogShader.CullMode = CullMode.None;
            RedrawDepthFogShader.Effect = StandardShaders.FogBlurRedrawShader2D;
            RedrawDepthFogShader.LightingOn = false;
            RedrawDepthFogShader.MaterialStruct.Diffuse.SetAs_White();
            RedrawDepthFogShader.MeshPrimitive = MadMesh.MadPrimitives.Quad;
            RedrawDepthFogShader.ZBuffer = ZBuffer.DoNothing;
            RedrawDepthFogShader.Initialize(MadRendererBase);

            // OnReset dereferences the shader settings, so it is called after they are fully
            // built.
            OnReset();
        }

        /// <summary>
        /// Static, so it is shared by all instances and starts true; RedrawWithDepthAndFog lowers
        /// it after the first depth-blur upload.
        /// </summary>
        public static bool DepthBlurUpdate = true;
        public override void Resize(SizeClass Size)
        {
        }
        public override void OnReset()
        {

            MadRendererBase.DepthBlurUpdate = true;
            MadRendererBase.FogUpdate = true;

             
            RedrawDepthFogShader.WorldUpdate = true;
            RedrawDepthFogShader.TextureUpdate =true;
            RedrawDepthFogShader.AlphaUpdate =true;
        }
        public void Render(int SceneTexture, int PositionTexture, int SceneBlurTexture, int ResultTarget, bool EndScene)
        {
            DeviceManager.Device.SetRenderTarget(0, MadRendererBase.QuickTarget(ResultTarget));
            // Slots 1 to 3 are unbound so that this pass writes only to the result target.
            DeviceManager.Device.SetRenderTarget(1,  null);
            DeviceManager.Device.SetRenderTarget(2, null);
            DeviceManager.Device.SetRenderTarget(3, null);

            DeviceManager.BeginScene();
            DeviceManager.ClearTargetAndZBuffer(MadRendererBase.BlackColor, 1);

            DeviceManager.EffectManager[RedrawDepthFogShader.EffectID].SetValue("InitialSceneTexture", MadRendererBase.QuickTex(SceneTexture));
            DeviceManager.EffectManager[RedrawDepthFogShader.EffectID].SetValue("PositionTexture", MadRendererBase.QuickTex(PositionTexture));
            DeviceManager.EffectManager[RedrawDepthFogShader.EffectID].SetValue("SceneBlurTexture", MadRendererBase.QuickTex(SceneBlurTexture));

            RedrawWithDepthAndFog();

            if (EndScene)
            {
                MadRendererBase.EndActiveEffects();
                DeviceManager.EndScene();
            }
        }

        private void RedrawWithDepthAndFog()
        {
            // Either flag triggers the upload, but only the static flag is lowered here, so while
            // the renderer base's flag stays set the depth blur is reapplied on every call.
            if (DepthBlurUpdate || MadRendererBase.DepthBlurUpdate)
            {
                MadRendererBase.SetDepthBlur(RedrawDepthFogShader, MadRendererBase.CurrentDepthBlur);
                DepthBlurUpdate = false;
            }

            // The focus point follows the camera, so it is sent on every call rather than only
            // when a flag is raised.
            if ((MadRendererBase.CurrentDepthBlur.Enable) && (MadRendererBase.CurrentDepthBlur.CameraIsFocusPoint))
            {

                DeviceManager.EffectManager[RedrawDepthFogShader.EffectID].SetValue("DepthBlur_FocusPoint", MadRendererBase.Camera.Position);
            }

            MadRendererBase.PostProcessRender(RedrawDepthFogShader, MadRendererBase.FullScreenRenderWorld);

            // With these lowered, later calls reuse the uploaded world, texture and alpha state
            // until OnReset raises them again.
            RedrawDepthFogShader.WorldUpdate = 
                RedrawDepthFogShader.TextureUpdate =
                RedrawDepthFogShader.AlphaUpdate = false;
        }

    }
}
