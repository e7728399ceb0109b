/*
 * A minimal renderer that draws straight to the back buffer through the base class's standard
 * paths. The lighting, splatter, alpha-blended, warping, reflection and render-target stages do
 * nothing. The InShadow flag, set by the shadow-map and redraw stages, makes every draw call
 * return early until a scene or post-rendering stage clears it. Global lights are pushed only on
 * the first scene begin. SetEffect selects a fixed pass for two shader kinds, and PrepAlpha
 * switches blend and test state only when it changes.
 */
using System.Collections.Generic;

using Base3DWrappers;
using MadMan3D.Definitions.MadCamera;
using MadMan3D.Definitions.MadLights;
using MadMan3D.Definitions.MadShaders;
using MadMan3D.Definitions.MadSplatter;
using MadMan3D.Rendering.DeviceManager;
using Microsoft.Xna.Framework.Graphics;


namespace MadMan3D.Rendering
{
    public class TestRenderer : MadRendererBase
    {
        /// <summary>
        /// While true, Render, RenderGroup and InstancedRender draw nothing.
        /// </summary>
        bool InShadow;


        /// <summary>
        /// Cleared after the first BeginRender_1_Scene, so SetGlobalLightEffect runs only once for
        /// this renderer.
        /// </summary>
        bool upd8Lights = true;

        public override void BeginRender_0_ShadowMap(Vector3Class Center)
        {
            InShadow = true;
        }

        public override void BeginRender_0b_Reflections()
        {
        }

        public override void RenderTargetRender_Begin(int RenderTarget,
                                        ColorClass ClearColor, CameraInfo Camera, bool Reflection)
        {
        }

        public override void RenderTargetRender_End()
        {
        }

        public override void BeginRender_1_Scene(ColorClass ClearColor)
        {
            InShadow = false;
            if (upd8Lights)
            {
                SetGlobalLightEffect();
                upd8Lights = false;
            }
            SetUpCameraClipPlanes();
            // A null target on slot 0 means the back buffer, and slots 1–3 are unbound.
            MadRendererBase.DeviceManager.Device.SetRenderTarget(0, null);
            MadRendererBase.DeviceManager.Device.SetRenderTarget(1, null);
            MadRendererBase.DeviceManager.Device.SetRenderTarget(2, null);
            MadRendererBase.DeviceManager.Device.SetRenderTarget(3, null);
            MadRendererBase.DeviceManager.BeginScene();
            MadRendererBase.DeviceManager.ClearTargetAndZBuffer(ClearColor, 1);
        }

        public override void BeginRender_2_SceneRedraw()
        {
            InShadow = true;
        }

        public override void BeginRender_StraightToPostRendering()
        {
            InShadow = false;
            MadRendererBase.DeviceManager.Device.SetRenderTarget(0, null);
            MadRendererBase.DeviceManager.Device.SetRenderTarget(1, null);
            MadRendererBase.DeviceManager.Device.SetRenderTarget(2, null);
            MadRendererBase.DeviceManager.Device.SetRenderTarget(3, null);
            MadRendererBase.DeviceManager.BeginScene();
            MadRendererBase.DeviceManager.ClearTargetAndZBuffer(BlackColor, 1);
        }

        /// <summary>
        /// Clears to black with the depth buffer first, then clears the colour target again with
        /// ClearColor; depth stays at 1.
        /// </summary>
        public override void BeginRender_StraightToPostRendering(ColorClass ClearColor)
        {
            BeginRender_StraightToPostRendering();
            MadRendererBase.DeviceManager.ClearTarget(ClearColor);
        }

        /// <summary>
        /// Active effects must end before the scene closes; the base EndRender then runs last.
        /// </summary>
        public override void EndRender()
        {
            EndActiveEffects();
            MadRendererBase.DeviceManager.EndScene();

            base.EndRender();
        }

        /// <summary>
        /// Drawing is skipped during the shadow-map and redraw stages.
        /// </summary>
        public override void Render(ShaderInfo Info, MatrixClass World)
        {
            if (InShadow)
                return;

            StandardRender(Info, World);
        }

        public override void RenderGroup(List<ShaderInfo> Info,
                                        List<MatrixClass> World, int count)
        {
            if (InShadow)
                return;

            StandardRenderGroup(Info, World, count);
        }

        public override void InstancedRender(ShaderInfo Info,
                                        List<MatrixClass> World,
                                        List<Vector4Class> MaterialSet, int count)
        {
            if (InShadow)
                return;

            StandardInstancedRender(Info, World, MaterialSet, count);
        }

        /// <summary>
        /// Color always uses pass 0 and DiffuseTexture uses pass 1; any other effect keeps the pass
        /// it already has.
        /// </summary>
        internal override void SetEffect(ShaderInfo Info)
        {
            switch (Info.Effect)
            {
                case StandardShaders.Color:
                    {
                        Info.Pass = 0;
                        break;
                    }
                case StandardShaders.DiffuseTexture:
                    {
                        Info.Pass = 1;
                        break;
                    }
            }

            base.SetEffect(Info);
        }

        /// <summary>
        /// A negative AlphaTest means no alpha test. Blend and test are toggled only when the
        /// cached state differs, which avoids redundant device calls.
        /// </summary>
        internal override void PrepAlpha(ShaderInfo Info)
        {
            bool UsesAlpha = Info.AlphaBlend;
            bool UsesAlphaTest = Info.AlphaTest >= 0;

            if (UsesAlpha != AlphaBlendEnabled)
            {
                AlphaBlendEnabled = UsesAlpha;
                if (AlphaBlendEnabled)
                    MadRendererBase.DeviceManager.AlphaBlendEnable();
                else
                    MadRendererBase.DeviceManager.AlphaBlendDisable();
            }

            if (UsesAlphaTest != AlphaTestEnabled)
            {
                AlphaTestEnabled = UsesAlphaTest;

                // Enabling is left to the check below, because it also needs the reference value.
                if (!AlphaTestEnabled)
                    MadRendererBase.DeviceManager.AlphaTestDisable();
            }

            // Sent on every call while enabled, because the threshold can differ per shader. It is
            // scaled to 0–255 and truncated; for example, 0.5 becomes 127.
            if (AlphaTestEnabled)
                MadRendererBase.DeviceManager.AlphaTestEnable((int)(Info.AlphaTest * 255));
        }

        /// <summary>
        /// Lights are not drawn by this renderer.
        /// </summary>
        public override void RenderLight(int MeshID, LightClass Light,
                                        MatrixClass MeshTransform)
        {
        }

        public override void RenderLight(ShaderInfo ShaderInfo, 
                                        LightClass LightInfo, MatrixClass RenderWorld)
        {
        }

        public override void RenderSplatter(Splatter Splatter)
        {
        }

        public override void SetShadowMap(Base3DWrappers.Vector3Class ShadowLightPosition,
                                        Base3DWrappers.Vector3Class ShadowMapDimensions)
        {
        }

        public override void GetShadowMap(Vector3Class Result_ShadowLightPosition,
                                            Vector3Class Result_ShadowMapDimensions)
        {
        }

        public override void BeginRender_4_Splatter()
        {

        }

        public override void BeginRender_5_AlphaBlendedScene()
        {

        }

        public override void BeginRender_6_FinalImageWarping()
        {

        }

        /// <summary>
        /// Clears InShadow so post-rendering draws are not skipped.
        /// </summary>
        public override void BeginRender_7_PostRendering()
        {
            InShadow = false;
        }

        public override void BeginRender_3_Lighting()
        {

        }
    }
}
