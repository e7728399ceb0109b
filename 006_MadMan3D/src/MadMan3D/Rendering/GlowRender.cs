/*
 * Draws the final glow pass. It unbinds all four render targets, clears the output to black, gives
 * the Glow effect the scene, luminance and blurred glow textures, and draws a full-screen
 * primitive with them. Initialize must run before Render. OnReset marks world, texture and alpha
 * values for upload, and each draw clears those flags so later frames skip them until the next
 * reset.
 */
using Base3DWrappers;
using Microsoft.Xna.Framework.Graphics;
using MadMan3D.Rendering;
using MadMan3D.Definitions;
using MadMan3D.Definitions.MadMesh;
using MadMan3D.Definitions.MadShaders;

namespace MadMan3D.Rendering
{
    public class GlowRender : RenderComponent
    {
        private ShaderInfo RedrawWithGlowShader;

        public GlowRender(MadRendererBase MadRendererBase, string CodeString) : base(MadRendererBase, CodeString)
        {
        }

        public override void Initialize(SizeClass Size)
        {
            RedrawWithGlowShader = new ShaderInfo();
            RedrawWithGlowShader.CullMode = MadMan3D.Definitions.MadShaders.CullMode.CullClockwiseFace;
            RedrawWithGlowShader.Effect = StandardShaders.Glow;
            RedrawWithGlowShader.LightingOn = false;
            RedrawWithGlowShader.MaterialStruct.Diffuse.SetAs_White();
            RedrawWithGlowShader.MeshPrimitive = MadPrimitives.Shadow;
            RedrawWithGlowShader.ZBuffer = ZBuffer.ON;
            RedrawWithGlowShader.Initialize(this.MadRendererBase);
            this.OnReset();
        }

        /// <summary>
        /// Nothing here depends on the screen size, so a resize needs no work.
        /// </summary>
        public override void Resize(SizeClass Size)
        {
        }

        public override void OnReset()
        {
            RedrawWithGlowShader.WorldUpdate = true;
            RedrawWithGlowShader.TextureUpdate = true;
            RedrawWithGlowShader.AlphaUpdate = true;
        }

        /// <summary>
        /// The three texture arguments are texture manager indices, resolved through QuickTex. When
        /// EndScene is false, the effects and the scene are left open for further drawing.
        /// </summary>
        public void Render(int SceneTexture, int FinalLuminanceTexture, int GlowBlurTexture, bool EndScene)
        {
            // Unbinding slots 1 to 3 as well means no target from an earlier multi-target pass
            // still receives output.
            DeviceManager.Device.SetRenderTarget(0, null);
            DeviceManager.Device.SetRenderTarget(1, null);
            DeviceManager.Device.SetRenderTarget(2, null);
            DeviceManager.Device.SetRenderTarget(3, null);
            
            
            DeviceManager.BeginScene();
            DeviceManager.ClearTargetAndZBuffer(MadRendererBase.BlackColor, 1);

            DeviceManager.EffectManager[RedrawWithGlowShader.EffectID].SetValue("ToneMapScene", true);

            DeviceManager.EffectManager[RedrawWithGlowShader.EffectID].SetValue("FinalLuminanceTexture", this.MadRendererBase.QuickTex(FinalLuminanceTexture));
            DeviceManager.EffectManager[RedrawWithGlowShader.EffectID].SetValue("GlowTexture", MadRendererBase.QuickTex(GlowBlurTexture));
            DeviceManager.EffectManager[RedrawWithGlowShader.EffectID].SetValue("FinalSceneTexture", MadRendererBase.QuickTex(SceneTexture));

            this.RedrawWithGlow();
            if (EndScene)
            {
                MadRendererBase.EndActiveEffects();
                DeviceManager.EndScene();
            }
        }

        private void RedrawWithGlow()
        {
            this.MadRendererBase.PostProcessRender(RedrawWithGlowShader, MadRendererBase.FullScreenRenderWorld);
            // These flags stay cleared until OnReset raises them again.
            RedrawWithGlowShader.WorldUpdate = false;
            RedrawWithGlowShader.TextureUpdate = false;
            RedrawWithGlowShader.AlphaUpdate = false;
        }
    }
}
