/*
 * Two full-screen post-process components. SceneMergeRender combines a scene texture with an alpha
 * texture into a result target. MSJaggyBlurer runs an edge-blur effect over a scene texture,
 * controlled by an intensity threshold. Each one sets up its shader in Initialize and then calls
 * OnReset. Render binds the result target, clears it to black, sets the effect textures and draws
 * one quad. The EndScene argument lets the caller keep the scene open to draw more into the same
 * target.
 */
using MadMan3D.Definitions;

using Microsoft.Xna.Framework;
using Base3DWrappers;
using MadMan3D.Definitions.MadCamera;
using MadMan3D.Definitions.MadMesh;
using MadMan3D.Definitions.MadShaders;
using CullMode = MadMan3D.Definitions.MadShaders.CullMode;
using MadMan3D.Definitions.MadLights;
using MadMan3D.Rendering.DeviceManager;
using Microsoft.Xna.Framework.Graphics;

namespace MadMan3D.Rendering
{
    public class SceneMergeRender : RenderComponent
    {
        /// <summary>
        /// Created in Initialize, so Render and OnReset need Initialize to have run first.
        /// </summary>
        private ShaderInfo SceneMergeShader;

        public SceneMergeRender(MadRendererBase MadRendererBase, string CodeString)
            : base(MadRendererBase, CodeString)
        {
        }

        public override void Initialize(SizeClass Size)
        {
            //Crate MergeShader
            SceneMergeShader = new ShaderInfo();
            SceneMergeShader.CullMode = CullMode.None;
            SceneMergeShader.Effect = StandardShaders.SceneMerge;
            SceneMergeShader.LightingOn = false;
            // The diffuse colour is set to white so it does not tint the merged result.
            SceneMergeShader.MaterialStruct.Diffuse.SetAs_White();
            SceneMergeShader.MeshPrimitive = MadPrimitives.PrimFullScreenQuadXZ;
            SceneMergeShader.ZBuffer = ZBuffer.IgnoreZBuffer;
            SceneMergeShader.Initialize(MadRendererBase);

            OnReset();
        }

        /// <summary>
        /// Nothing here depends on screen size, so there is nothing to resize.
        /// </summary>
        public override void Resize(SizeClass Size)
        {
        }

        public override void OnReset()
        {
            SceneMergeShader.WorldUpdate = true;
            SceneMergeShader.TextureUpdate = true;
            SceneMergeShader.AlphaUpdate = true;
        }

        /// <summary>
        /// All three int arguments are texture-manager handles. When EndScene is false, the caller
        /// must end active effects and the scene itself.
        /// </summary>
        public void Render(int SceneTexture, int AlphaTexture, int ResultTarget, bool EndScene)
        {
            DeviceManager.Device.SetRenderTarget(0, MadRendererBase.QuickTarget(ResultTarget));
            DeviceManager.Device.SetRenderTarget(1, null);
            DeviceManager.Device.SetRenderTarget(2, null);
            DeviceManager.Device.SetRenderTarget(3, null);

            DeviceManager.BeginScene();
            DeviceManager.ClearTargetAndZBuffer(MadRendererBase.BlackColor, 1);

            // Both textures must be bound before PostProcessRender, which draws with the effect's
            // current values.
            DeviceManager.EffectManager[SceneMergeShader.EffectID].SetValue("AlphaTexture", MadRendererBase.QuickTex(AlphaTexture));
            DeviceManager.EffectManager[SceneMergeShader.EffectID].SetValue("SceneTexture", MadRendererBase.QuickTex(SceneTexture));

            MadRendererBase.PostProcessRender(SceneMergeShader, MadRendererBase.FullScreenRenderWorld);

            // Lowered after the first draw; OnReset raises them again.
            SceneMergeShader.WorldUpdate = false;
            SceneMergeShader.TextureUpdate = false;
            SceneMergeShader.AlphaUpdate = false;

            if (EndScene)
            {
                MadRendererBase.EndActiveEffects();
                DeviceManager.EndScene();
            }
        }

        
    }

    /// <summary>
    /// Same lifecycle as SceneMergeRender, but it reads one scene texture and has no alpha input.
    /// </summary>
    public class MSJaggyBlurer : RenderComponent
    {
        private ShaderInfo MSJaggyBlurerShader;

        public MSJaggyBlurer(MadRendererBase MadRendererBase, string CodeString)
            : base(MadRendererBase, CodeString)
        {
           
        }

        public override void Initialize(SizeClass Size)
        {
            MSJaggyBlurerShader = new ShaderInfo();
            MSJaggyBlurerShader.CullMode = CullMode.None;
            MSJaggyBlurerShader.Effect = StandardShaders.MSJaggyBlurer;
            MSJaggyBlurerShader.LightingOn = false;
            MSJaggyBlurerShader.MaterialStruct.Diffuse.SetAs_White();
            MSJaggyBlurerShader.MeshPrimitive = MadPrimitives.PrimFullScreenQuadXZ;
            MSJaggyBlurerShader.ZBuffer = ZBuffer.IgnoreZBuffer;
            MSJaggyBlurerShader.Initialize(MadRendererBase);

            OnReset();
        }

        public override void Resize(SizeClass Size)
        {
        }

        public override void OnReset()
        {
            MSJaggyBlurerShader.WorldUpdate = true;
            MSJaggyBlurerShader.TextureUpdate = true;
            MSJaggyBlurerShader.AlphaUpdate = true;
        }

        /// <summary>
        /// Shared by every instance and sent to the effect on each Render, so a change takes effect
        /// on the next frame.
        /// </summary>
        public static float IntensityThreshold = 0.8f;

        public void Render(int SceneTexture, int ResultTarget, bool EndScene)
        {
            DeviceManager.Device.SetRenderTarget(0, MadRendererBase.QuickTarget(ResultTarget));
            DeviceManager.Device.SetRenderTarget(1, null);
            DeviceManager.Device.SetRenderTarget(2, null);
            DeviceManager.Device.SetRenderTarget(3, null);

            DeviceManager.BeginScene();
            DeviceManager.ClearTargetAndZBuffer(MadRendererBase.BlackColor, 1);

            DeviceManager.EffectManager[MSJaggyBlurerShader.EffectID].SetValue("SceneTexture", MadRendererBase.QuickTex(SceneTexture));
            DeviceManager.EffectManager[MSJaggyBlurerShader.EffectID].SetValue("IntensityThreshold", IntensityThreshold);
            // Draws only after both effect parameters have been set.
            EdgeBlurRender();

            if (EndScene)
            {
                MadRendererBase.EndActiveEffects();
                DeviceManager.EndScene();
            }
        }

        /// <summary>
        /// Draws the quad, then lowers the update flags until the next OnReset.
        /// </summary>
        private void EdgeBlurRender()
        {
            MadRendererBase.PostProcessRender(MSJaggyBlurerShader, MadRendererBase.FullScreenRenderWorld);
            MSJaggyBlurerShader.WorldUpdate = false;
            MSJaggyBlurerShader.TextureUpdate = false;
            MSJaggyBlurerShader.AlphaUpdate = false;
        }
    }
}
