/*
 * Renders a frame through a fixed sequence of stages, each started by a BeginRender_N method that
 * sets RenderMode and the device's render targets and depth buffer. Stage 1 draws into a position
 * target, and stage 2 switches to a multisampled scene target and depth buffer. Stage 4 applies
 * depth blur and fog and opens an alpha target for stages 5 and 6. Stage 7 merges the results and
 * either runs HDR luminance and glow or copies the image to the back buffer. Every draw call
 * (Render, RenderGroup, InstancedRender) reads RenderMode to choose the shader pass, alpha state
 * and draw path. Local lights are collected between BeginSetLights and the next scene redraw,
 * which uploads them to the shared effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MadMan3D.Definitions.MadLights;
using Microsoft.Xna.Framework.Graphics;
using MadMan3D.Definitions.MadMesh;
using MadMan3D.Definitions.MadShaders;
using Base3DWrappers;
using MadMan3D.Definitions;
using MadMan3D.Definitions.MadCamera;
using Microsoft.Xna.Framework;
using MadMan3D.Definitions.MadSplatter;
using Microsoft.Xna.Framework.GamerServices;
using Utilities;

namespace MadMan3D.Rendering
{
    /// <summary>
    /// Frame renderer whose draw calls change behaviour with the current stage; helper components
    /// are held in static fields, so every instance shares one set of them.
    /// </summary>
    public class MultiSampledRenderer : MadRendererBase
    {
        /// <summary>
        /// Caps the local lights: the light arrays have this many slots, and AddLight ignores any
        /// light beyond it.
        /// </summary>
        protected const int MaxLights = 4;
        /// <summary>
        /// Built as "MS_" plus the multisample type's name; it is appended to every render target
        /// name and passed to each component.
        /// </summary>
        private string CodeString;
        private MultiSampleType MSType;
        private int MSQuality;

        /// <summary>
        /// Multisampled depth buffer sized to BGSize; it is bound only between
        /// BeginRender_2_SceneRedraw and BeginRender_3_Lighting.
        /// </summary>
        private DepthStencilBuffer DepthBuffer_MS;
        /// <summary>
        /// The device's own depth buffer, restored in BeginRender_3_Lighting and before the
        /// multisampled buffer is disposed on resize.
        /// </summary>
        private DepthStencilBuffer DepthBuffer_Standard;
        /// <summary>
        /// Texture-manager IDs of the intermediate targets; they stay -1 until SubInitialize
        /// creates them.
        /// </summary>
        private int RenderTarget_MSScene = -1;
        private int RenderTarget_DepthNFog = -1;
        private int RenderTarget_Position = -1;
        private int RenderTarget_Alpha = -1;
        private int RenderTarget_FinalMerge = -1;

        /// <summary>
        /// Full-screen square with the 2D shader and no depth, used to copy any intermediate
        /// texture onto the current target.
        /// </summary>
        private ShaderInfo RedrawShader;

        /// <summary>
        /// Set in BeginRender_4_Splatter when depth blur or fog is enabled; it makes the DepthNFog
        /// target, not the multisampled scene, the source for image warp, post rendering and the
        /// warped debug view.
        /// </summary>
        private bool DepthNFogActive;
        /// <summary>
        /// Cleared in BeginRender_4_Splatter and set by any draw in AlphaBlendedScene or ImageWarp
        /// mode; only when it is true does BeginRender_7_PostRendering merge the alpha target into
        /// the scene.
        /// </summary>
        private bool AlphaMergeActive;
        
        /// <summary>
        /// These components are created by the first SubInitialize and then reused, so later
        /// instances share them.
        /// </summary>
        private static LuminanceCalculator LuminanceCalculator;
        private static GlowCreator GlowCreator;
        private static GlowRender GlowRender;
        private static ShadowTarget ShadowTarget;
        private static SceneBlurCreator SceneBlurCreator;
        private static DepthNFogRenderer DepthNFogRenderer;
        /// <summary>
        /// Per-instance component, unlike the static ones; it queues avatars during the position
        /// stage and draws them later.
        /// </summary>
        private AvatarRenderOrganizer AvatarRenderOrganizer;
        private static SceneMergeRender SceneMergeRender;

        /// <summary>
        /// All eight components in one array, so reset, resize and first-time initialization can
        /// loop over them.
        /// </summary>
        private RenderComponent[] RenderComponents;

        /// <summary>
        /// Current stage, read by every draw call, SetPass, PrepAlpha and SetZBuffer.
        /// </summary>
        private RenderModes RenderMode;
        /// <summary>
        /// Holds the stage active before BeginDepthBufferFill so EndDepthBufferFill can restore it;
        /// nesting a second fill overwrites it.
        /// </summary>
        private RenderModes PreDepthBufferFillMode;

        /// <summary>
        /// Number of light slots filled since BeginSetLights, from 0 to MaxLights.
        /// </summary>
        protected int TotalLocalLights;
        /// <summary>
        /// True at start and after SetGlobalLight; the next scene redraw pushes the global light
        /// once and clears it.
        /// </summary>
        private bool upd8GlobalLight = true;
        /// <summary>
        /// Copy of the color passed to BeginRender_1_Scene, later quartered into tempC as the clear
        /// color for the avatar pass.
        /// </summary>
        private ColorClass ClearColor = new ColorClass();
        private ColorClass tempC = new ColorClass();

        /// <summary>
        /// Stage values. Render, RenderGroup and InstancedRender issue no draw in Lighting mode,
        /// and SetPass throws for the avatar rim-light effect in any mode its switch does not list.
        /// </summary>
        private enum RenderModes : int
        {
            Shadow = 0,
            Scene_Position = 1,
            Scene = 2,
            Lighting = 3,
            AlphaBlendedScene = 4,
            ImageWarp = 5,
            Post = 6,
            PreSceneDepthFill = 7,
            Other = 8,
        }
        
        /// <summary>
        /// Returns false, so alpha-blended draws take the unlit StandardRender path and SetPass
        /// gives them pass 10.
        /// </summary>
        private bool FullAlphaLighting
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Acts only during the Scene_Position stage, and calls in any other stage are dropped. It
        /// sets the avatar's light colors and queues the avatar; the organizer draws it later in
        /// BeginRender_2_SceneRedraw and BeginRender_4_Splatter.
        /// </summary>
        public override void RenderAvatar(AvatarRenderer AvatarRenderer, List<Matrix> Bones_Render, 
            AvatarExpression AvatarExpression, Vector3Class AvatarPosition, bool[] IntersectingLights)
        {
            if (RenderMode != RenderModes.Scene_Position)
                return;

            SetAvatarLighting(AvatarRenderer, AvatarPosition, IntersectingLights);
            AvatarRenderOrganizer.AddAvatar(AvatarRenderer, Bones_Render, AvatarExpression, AvatarPosition);
        }

        /// <summary>
        /// Draws an avatar straight away; any exception is written to the console and swallowed, so
        /// it does not reach the caller.
        /// </summary>
        private void RenderAvatar_Quick(AvatarRenderer AvatarRenderer, List<Matrix> Bones_Render, AvatarExpression AvatarExpression,
            Vector3Class AvatarPosition)
        {
            try
            {
                AvatarRenderer.Draw(Bones_Render, AvatarExpression);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Sums the global light and the local lights that touch the avatar, clamps the totals, and
        /// eases them from the colors the avatar renderer already holds. Global colors are
        /// PowerMultiplier × channel / 255, so Ambient.R 255 with multiplier 0.5 starts the ambient
        /// X at 0.5.
        /// </summary>
        private void SetAvatarLighting(AvatarRenderer AvatarRenderer, Vector3Class AvatarPosition, bool[] IntersectingLights)
        {
            AmbientLightColor.X = GlobalLight.PowerMultiplier * GlobalLight.Ambient.R / 255.0f;
            AmbientLightColor.Y = GlobalLight.PowerMultiplier * GlobalLight.Ambient.G / 255.0f;
            AmbientLightColor.Z = GlobalLight.PowerMultiplier * GlobalLight.Ambient.B / 255.0f;
            LightColor.X = GlobalLight.PowerMultiplier * GlobalLight.Diffuse.R / 255.0f;
            LightColor.Y = GlobalLight.PowerMultiplier * GlobalLight.Diffuse.G / 255.0f;
            LightColor.Z = GlobalLight.PowerMultiplier * GlobalLight.Diffuse.B / 255.0f;

            // Light 0 is always added, and light i for i ≥ 1 only when IntersectingLights[i - 1]
            // is true, so the flag array is offset by one and needs at least TotalLocalLights - 1
            // entries.
            for (int i = 0; i < TotalLocalLights; i++)
            {
                //doesnt use this global test
                if (i > 0 && !IntersectingLights[i - 1])
                    continue;

                AmbientLightColor.X += Light_Ambients[i].X;
                AmbientLightColor.Y += Light_Ambients[i].Y;
                AmbientLightColor.Z += Light_Ambients[i].Z;

                LightColor.X += Light_Diffuses[i].X;
                LightColor.Y += Light_Diffuses[i].Y;
                LightColor.Z += Light_Diffuses[i].Z;
            }

            // Multiplier 1 leaves the sums unchanged; the clamp limits the ambient to length 0.5
            // and the diffuse to length 1.5.
            AvatarLightNormalize(AmbientLightColor, 0.5f, 1.0f);
            AvatarLightNormalize(LightColor, 1.5f, 1.0f);

            // The colors still on the avatar renderer are the ones written by the previous call,
            // so they serve as the previous frame's values.
            AmbientLightColor_Last.SetValue(AvatarRenderer.AmbientLightColor.X,
                                            AvatarRenderer.AmbientLightColor.Y,
                                            AvatarRenderer.AmbientLightColor.Z);
            LightColor_Last.SetValue(AvatarRenderer.LightColor.X, AvatarRenderer.LightColor.Y,
                                     AvatarRenderer.LightColor.Z);

            // The factor shrinks as the frame takes longer: 1/60 s gives 1 − 1.5 × 0.0167 ≈ 0.975,
            // and any frame of 2/3 s or more gives 0 because of Math.Max.
            float lerpFactor = Math.Max(0, 1.0f - 1.5f * SecondsElapsed);
            AmbientLightColor.SetAs_Lerp(AmbientLightColor, AmbientLightColor_Last, lerpFactor);
            LightColor.SetAs_Lerp(LightColor, LightColor_Last, lerpFactor);

            // These values are read back as the previous colors on the next call for this avatar
            // renderer.
            AvatarRenderer.AmbientLightColor = AmbientLightColor.BaseVector;
            AvatarRenderer.LightColor = LightColor.BaseVector;
            AvatarRenderer.LightDirection = LightDirection.BaseVector;
        }

        /// <summary>
        /// Scales the vector in place by Multiplier, then shrinks it to length Max if it is longer,
        /// keeping its direction. For example (2, 0, 0) with Max 1.5 has length squared 4 &gt;
        /// 2.25, so the factor is 1.5 / 2 = 0.75 and the result is (1.5, 0, 0). A zero vector never
        /// passes the test, so it is never divided by zero.
        /// </summary>
        private void AvatarLightNormalize(Vector3Class LightColor, float Max, float Multiplier)
        {
            LightColor.SetAs_Multiply(LightColor, ref Multiplier);
            float lengthsq;
            Vector3Class.LengthSq(LightColor, out lengthsq);
            if (lengthsq > Max * Max)
            {
                float factor = Max / FloatMath.Sqrt(lengthsq);
                LightColor.SetAs_Multiply(LightColor, ref factor);
            }
        }

#region Render Delegation

        /// <summary>
        /// True, so scene draws use StandardRender with pass 1 + MaxLightIntersection rather than
        /// pass 6.
        /// </summary>
        private bool UseAllLightsRender = true;

        /// <summary>
        /// Lit scene draw. When the material has a shadow intensity above zero it draws the same
        /// mesh a second time with pass 9, multiplying the color already on the target by one minus
        /// the shader's output color, which darkens shadowed pixels.
        /// </summary>
        private void Render_Scene(ShaderInfo Info, MatrixClass World)
        {
            debugRenderCount_fulllighting++;
            if (UseAllLightsRender)
            {
                StandardRender(Info, World);
            }

            // shadow application
            if (Info.ShadowIntensity > 0)
            {
                debugRenderCount_withshadow++;
                // Source factor Zero and destination factor InverseSourceColor give result =
                // destination × (1 − source color); alpha testing is turned off for this pass.
                DeviceManager.AlphaBlendEnable(Blend.Zero, Blend.InverseSourceColor);
                DeviceManager.AlphaTestDisable();

                //identical to what is normally multiplied
                Info.Pass = 9;
                // SetEffect applies pass 9, then the shadow map from the shared ShadowTarget is
                // bound on top of it.
                SetEffect(Info);
                DeviceManager.EffectManager[Info.EffectID].SetValue("ShadowTexture",
                                                                    QuickTex(ShadowTarget.ShadowMapTexture));

                // Pushes the texture set after SetEffect to the effect before the mesh is drawn.
                DeviceManager.EffectManager[Info.EffectID].CommitChanges();
                DeviceManager.MeshManager[Info.MeshID].Draw();

                DeviceManager.AlphaBlendDisable();
                // The blend and test states were changed directly on the device, so the cached
                // flags are reset to match and the next PrepAlpha reapplies what it needs.
                AlphaBlendEnabled = false;
                AlphaTestEnabled = false;
            }
        }

        /// <summary>
        /// Single-object draw: SetPass runs first so the pass matches the stage, then the switch
        /// picks the draw path; stages the switch does not list draw nothing.
        /// </summary>
        public override void Render(ShaderInfo Info, MatrixClass World)
        {
            // Any alpha-blended draw means the alpha target has content that post rendering must
            // merge.
            if (RenderMode == RenderModes.AlphaBlendedScene)
                AlphaMergeActive = true;

            SetPass(Info);

            switch (RenderMode)
            {
                case RenderModes.Post:
                    {
                        debugRenderCount_post++;
                        StandardRender(Info, World);
                    }
                    break;
                case RenderModes.AlphaBlendedScene:
                    {
                        debugRenderCount_alphablended++;
                        if (FullAlphaLighting)
                        {
                            Render_Scene(Info, World);
                        }
                        else
                        {
                            StandardRender(Info, World);
                        }
                    }
                    break;
                case RenderModes.Scene:
                    {
                        Render_Scene(Info, World);
                    }
                    break;
                case RenderModes.PreSceneDepthFill:
                    StandardRender(Info, World);
                    break;
                case RenderModes.Scene_Position:
                    {
                        debugRenderCount_position++;
                        StandardRender(Info, World);
                    }
                    break;
                case RenderModes.Shadow:
                    {
                        debugRenderCount_toshadow++;
                        ShadowTarget.Render(Info, World);
                    }
                    break;
                case RenderModes.ImageWarp:
                    {
                        AlphaMergeActive = true;
                        debugRenderCount_imagewarp++;

                        // The warp mesh samples the current scene image, DepthNFog when that stage
                        // ran or else the multisampled scene, instead of its own texture; the
                        // original ID is put back after the draw.
                        int oldTexture = Info.BaseTextureID;
                        if (DepthNFogActive)
                        {
                            Info.BaseTextureID = RenderTarget_DepthNFog;
                        }
                        else
                        {
                            Info.BaseTextureID = RenderTarget_MSScene;
                        }
                        
                        // Warp amount and brightness are set on the object's own effect before
                        // StandardRender applies it.
                        DeviceManager.EffectManager[Info.EffectID].SetValue("Warp", Info.Warp);
                        DeviceManager.EffectManager[Info.EffectID].SetValue("BrightnessMult", Info.WarpBrightness);
                        
                        // Forces the swapped texture to be bound even though the object's texture
                        // ID looked unchanged.
                        Info.TextureUpdate = true;
                        StandardRender(Info, World);
                        Info.BaseTextureID = oldTexture;
                    }
                    break;
            }
        }

        /// <summary>
        /// Batch draw. SetPass uses only Info[0], so every item in the group gets the first item's
        /// pass, and an empty list throws. Shadow, ImageWarp and PreSceneDepthFill draw nothing
        /// here, and the counters add Info.Count rather than count.
        /// </summary>
        public override void RenderGroup(List<ShaderInfo> Info, List<MatrixClass> World, int count)
        {
            if (RenderMode == RenderModes.AlphaBlendedScene)
                AlphaMergeActive = true;

            SetPass(Info[0]);

            switch (RenderMode)
            {
                case RenderModes.Post:
                    {
                        debugRenderCount_post += Info.Count;
                        StandardRenderGroup(Info, World, count);
                    }
                    break;
                case RenderModes.AlphaBlendedScene:
                    {
                        debugRenderCount_alphablended += Info.Count;
                        StandardRenderGroup(Info, World, count);
                    }
                    break;
                case RenderModes.Scene:
                    {
                        debugRenderCount_fulllighting += Info.Count;
                        StandardRenderGroup(Info, World, count);
                    }
                    break;
                case RenderModes.Scene_Position:
                    {
                        debugRenderCount_position += Info.Count;
                        StandardRenderGroup(Info, World, count);
                    }
                    break;
            }
        }

        /// <summary>
        /// Instanced draw with the same stage filter as RenderGroup; the pass comes from the single
        /// ShaderInfo shared by all instances.
        /// </summary>
        public override void InstancedRender(ShaderInfo Info, List<MatrixClass> World, List<Vector4Class> MaterialSet, int count)
        {
            if (RenderMode == RenderModes.AlphaBlendedScene)
                AlphaMergeActive = true;

            SetPass(Info);

            switch (RenderMode)
            {
                case RenderModes.Post:
                    {
                        // Counts count / MaxInstancedCount as the number of instances for the debug counters, so
                        // a count of 96 adds 2.
                        debugRenderCount_post += count / MaxInstancedCount;
                        StandardInstancedRender(Info, World, MaterialSet, count);
                    }
                    break;
                case RenderModes.AlphaBlendedScene:
                    {
                        debugRenderCount_alphablended += count / MaxInstancedCount;
                        StandardInstancedRender(Info, World, MaterialSet, count);
                    }
                    break;
                case RenderModes.Scene:
                    {
                        debugRenderCount_fulllighting += count / MaxInstancedCount;
                        StandardInstancedRender(Info, World, MaterialSet, count);
                    }
                    break;
                case RenderModes.Scene_Position:
                    {
                        debugRenderCount_position += count / MaxInstancedCount;
                        StandardInstancedRender(Info, World, MaterialSet, count);
                    }
                    break;
            }
        }

        /// <summary>
        /// Tells the shader to read scene depth only for draws that use depth and only in the
        /// AlphaBlendedScene and ImageWarp stages; those stages then get the position target filled
        /// during Scene_Position.
        /// </summary>
        internal override void SetZBuffer(ShaderInfo Info)
        {
            base.SetZBuffer(Info);

            bool Value = (Info.ZBuffer != ZBuffer.NoDepth && Info.ZBuffer != ZBuffer.Off
                && (RenderMode == RenderModes.AlphaBlendedScene
                || RenderMode == RenderModes.ImageWarp));

            DeviceManager.EffectManager[Info.EffectID].SetValue("UseDepthTexture", Value);
            if (Value)
            {
                DeviceManager.EffectManager[Info.EffectID].SetValue("PositionTexture",
                    DeviceManager.TextureManager[RenderTarget_Position].Texture);
            }
        }

        /// <summary>
        /// Sets the pass according to the render mode
        /// </summary>
        /// <param name="Info">The ShaderInfo object to set the pass onto</param>
        private void SetPass(ShaderInfo Info)
        {
            Info.Pass = 0; // default pass just in case;

            //HDR GLOW
            if (Info.Effect == StandardShaders.HDR_Glow)
            {
                if (RenderMode == RenderModes.Scene)
                {
                    Info.Pass = 1;
                }
                else
                {
                    Info.Pass = 0;
                }
            }

            //DEBUG RENDER
            if (Info.Effect == StandardShaders.DebugRender)
            {
                if (RenderMode == RenderModes.AlphaBlendedScene)
                {
                    Info.Pass = 1;
                }
                else
                {
                    Info.Pass = 0;
                }
            }

            //DEFAULT
            if (Info.Effect == StandardShaders.Default)
            {
                switch (RenderMode)
                {
                    default:
                        Info.Pass = 0;
                        break;
                    // Shadow mode leaves the pass at the 0 set above.
                    case RenderModes.Shadow:
                        break;
                    case RenderModes.Scene_Position:
                        {
                            Info.Pass = 8;
                        }
                        break;
                    case RenderModes.AlphaBlendedScene:
                    case RenderModes.Scene:
                        {
                            // FullAlphaLighting is false, so alpha-blended draws with the default
                            // effect always return with pass 10.
                            if (RenderMode == RenderModes.AlphaBlendedScene && !FullAlphaLighting)
                            {
                                // no lighting
                                Info.Pass = 10;
                                return;
                            }
                            if (Info.LightingOn)
                            {
                                if (UseAllLightsRender)
                                {
                                    // The pass follows the number of intersecting lights, so 2
                                    // lights gives pass 3.
                                    Info.Pass = 1 + Info.MaxLightIntersection;
                                }
                                else
                                {
                                    Info.Pass = 6;
                                }
                            }
                            else
                            {
                                Info.Pass = 0;
                            }
                        }
                        break;
                }
            }


            //AVATAR
            if (Info.Effect == StandardShaders.Avatar_Rim_Light)
            {
                switch (RenderMode)
                {
                    case RenderModes.Scene_Position:
                        Info.Pass = 0;
                        break;
                    case RenderModes.Scene:
                        Info.Pass = 1;
                        break;
                    case RenderModes.AlphaBlendedScene:
                        Info.Pass = 2;
                        break;
                    case RenderModes.Post:
                        Info.Pass = 3;
                        break;
                    case RenderModes.Shadow:
                        break;
                    default:
                        throw new Exception("multi sampled wtf os9d8u70");
                }
            }
        }

        /// <summary>
        /// Works out whether this draw needs blending and alpha testing, then changes device state
        /// only where that differs from the cached AlphaBlendEnabled and AlphaTestEnabled flags.
        /// The alpha-blended stage always blends with One / InverseSourceAlpha.
        /// </summary>
        internal override void PrepAlpha(ShaderInfo Info)
        {
            /// Prepares the Information in the device to render Alpha effects
            bool UseAlphaBlend = Info.AlphaBlend;
            // A negative AlphaTest means no test; 0 or more is the threshold as a fraction.
            bool UseTestAlpha = Info.AlphaTest >= 0f;
            
            if (RenderMode == RenderModes.AlphaBlendedScene)
            {
                UseAlphaBlend = true;
            }

            if (RenderMode == RenderModes.Scene || RenderMode == RenderModes.Scene_Position)
            {
                // For these three effects in the scene stages, hardware alpha testing is turned
                // off and the threshold goes to the shader's AlphaTest parameter instead, and only
                // when AlphaUpdate is set.
                if (Info.Effect == StandardShaders.Default ||
                    Info.Effect == StandardShaders.Avatar_Rim_Light ||
                    Info.Effect == StandardShaders.DebugRender
                    )
                {
                    UseTestAlpha = false;
                    if (RenderMode == RenderModes.Scene_Position)
                    {
                        // Position output is written with blending always off for these effects.
                        UseAlphaBlend = false;
                    }
                    if (Info.AlphaUpdate)
                        DeviceManager.EffectManager[Info.EffectID].SetValue("AlphaTest", Info.AlphaTest);
                }
            }
                
            /// First, Sets the Alpha Blending
            if (UseAlphaBlend != AlphaBlendEnabled)
            {
                AlphaBlendEnabled = UseAlphaBlend;
                if (AlphaBlendEnabled)
                {
                    // Blending can only be turned on in AlphaBlendedScene, Post or Scene; a
                    // request to turn it on in any other stage throws.
                    if (RenderMode == RenderModes.AlphaBlendedScene)
                    {
                        DeviceManager.AlphaBlendEnable(Blend.One, Blend.InverseSourceAlpha);
                    }
                    else if (RenderMode == RenderModes.Post)
                    {
                        DeviceManager.AlphaBlendEnable();
                    }
                    else if (RenderMode == RenderModes.Scene)
                    {
                        DeviceManager.AlphaBlendEnable();
                    }
                    else
                    {
                        throw new Exception("Alpha Setting Logic Error");
                    }
                }
                else
                {
                    DeviceManager.AlphaBlendDisable();
                }
            }

            /// Second, Sets the Alpha Testing, respects alpha blending
            if (UseTestAlpha != AlphaTestEnabled)
            {
                AlphaTestEnabled = UseTestAlpha;
                if (!AlphaTestEnabled)
                    DeviceManager.AlphaTestDisable();
            }
            // The reference value is set on every call while testing is on, because it can differ
            // between draws; AlphaTest 0.5 gives (int)127.5 = 127.
            if (AlphaTestEnabled)
                DeviceManager.AlphaTestEnable((int)(Info.AlphaTest * 255));
        }


        /// <summary>
        /// Splatter objects draw nothing with this renderer.
        /// </summary>
        public override void RenderSplatter(Splatter Splatter)
        {
        }
#endregion

#region Render Light Collection and Organization
        /// <summary>
        /// One slot per local light, filled by SetLight and uploaded whole by CommitLights; slots
        /// past TotalLocalLights keep whatever they last held.
        /// </summary>
        protected Vector3[] Light_Positions = new Vector3[MaxLights];
        protected Vector3[] Light_Ambients = new Vector3[MaxLights];
        protected Vector3[] Light_Diffuses = new Vector3[MaxLights];
        protected Vector3[] Light_Speculars = new Vector3[MaxLights];
        protected Vector3[] Light_Attenuations = new Vector3[MaxLights];
        protected Vector3[] Light_Directions = new Vector3[MaxLights];
        protected float[] Light_AreaRadii = new float[MaxLights];
        protected int[] Light_IsDirectionals = new int[MaxLights];
        protected float[] Light_AnglesMins = new float[MaxLights];
        protected float[] Light_AnglesMaxs = new float[MaxLights];

        /// <summary>
        /// Stores the multisample settings used for the multisampled depth buffer, scene target and
        /// avatar organizer. LogLuvMode 0 makes SubInitialize use Rgba1010102 for the scene-format
        /// targets, and the name suffix becomes for example "MS_FourSamples".
        /// </summary>
        public MultiSampledRenderer(MultiSampleType MSType, int MSQuality)
        {
            this.MSType = MSType;
            this.MSQuality = MSQuality;

            LogLuvMode = 0;

            CodeString = "MS_" + MSType.ToString();
        }

        /// <summary>
        /// Static flag shared by all instances, flipped by DebugTestToggle.
        /// </summary>
        public static bool DebugTestToggleBool = false;
        public static void DebugTestToggle()
        {
            DebugTestToggleBool = !DebugTestToggleBool;
        }

#region Reset

        /// <summary>
        /// Clearing the cached Positions parameter makes CommitLights fetch every light parameter
        /// again from the shared effect. Components are reset only once SubInitialize has created
        /// the array.
        /// </summary>
        protected override void OnReset()
        {
            base.OnReset();
            SharedLightEffect_Positions = null;

            if (RenderComponents == null)
                return;

            for (int i = 0; i < RenderComponents.Length; i++)
            {
                RenderComponents[i].OnReset();
            }
        }
#endregion
#region Initialization

        /// <summary>
        /// Creates the depth buffers, the five intermediate targets, the redraw shader and the
        /// components, all sized to BGSize.
        /// </summary>
        protected override void SubInitialize()
        {
            base.SubInitialize();

            // The multisampled depth buffer copies the device buffer's format and uses the same
            // multisample type and quality as the scene target it is bound with.
            DepthFormat DepthStencilFormat = Device.DepthStencilBuffer.Format;
            DepthBuffer_MS = new DepthStencilBuffer(Device,
                BGSize.Width, BGSize.Height, DepthStencilFormat, MSType, MSQuality);
            DepthBuffer_Standard = DeviceManager.Device.DepthStencilBuffer;

            // Rgba1010102 when LogLuvMode is 0, otherwise 8-bit Color; the multisampled scene,
            // DepthNFog and FinalMerge targets use it.
            SurfaceFormat HDRFormat = SurfaceFormat.Color;
            if (LogLuvMode == 0)
            {
                HDRFormat = SurfaceFormat.Rgba1010102;
            }
            
            // Only the scene target is multisampled; the position target stores two floats per
            // pixel and the alpha target is 8-bit color, both without multisampling.
            RenderTarget_MSScene = CreateRenderTargetTexture("_RenderTarget_MS_" + CodeString,
                BGSize.Width, BGSize.Height, 1, HDRFormat, null, MSType, MSQuality);
            RenderTarget_DepthNFog = CreateRenderTargetTexture("_RenderTarget_DepthNFog_" + CodeString,
                BGSize.Width, BGSize.Height, 1, HDRFormat, null);
            RenderTarget_Position = CreateRenderTargetTexture("_RenderTarget_Position_" + CodeString,
                BGSize.Width, BGSize.Height, 1, SurfaceFormat.Vector2, null, MultiSampleType.None, 0);
            RenderTarget_Alpha = CreateRenderTargetTexture("_RenderTarget_Alpha_" + CodeString,
                BGSize.Width, BGSize.Height, 1, SurfaceFormat.Color, null, MultiSampleType.None, 0);
            RenderTarget_FinalMerge = CreateRenderTargetTexture("_RenderTarget_FinalMerge_" + CodeString,
                BGSize.Width, BGSize.Height, 1, HDRFormat, null);

            // Counter-clockwise culling, no lighting, white diffuse and no depth test, so it shows
            // the texture unchanged over the whole screen.
            RedrawShader = new ShaderInfo();
            RedrawShader.CullMode = Definitions.MadShaders.CullMode.CCW;
            RedrawShader.Effect = StandardShaders.Basic_2D;
            RedrawShader.LightingOn = false;
            RedrawShader.MaterialStruct.Diffuse.SetAs_White();
            RedrawShader.MeshPrimitive = MadPrimitives.Square;
            RedrawShader.ZBuffer = ZBuffer.NoDepth;
            RedrawShader.Initialize(this);

            // bug out if initialization occurs twice
            bool NewRenderComponents = false;

            // The static components are built and initialized only when none exist yet; otherwise
            // this instance reuses the existing ones without initializing them again.
            if (LuminanceCalculator == null)
            {
                LuminanceCalculator = new LuminanceCalculator(this, CodeString);
                GlowCreator = new GlowCreator(this, 4, CodeString, LogLuvMode != 0);
                GlowRender = new GlowRender(this, CodeString);
                ShadowTarget = new ShadowTarget(this, CodeString, SharedEffect);
                SceneBlurCreator = new SceneBlurCreator(this, 2, CodeString, LogLuvMode != 0);
                DepthNFogRenderer = new DepthNFogRenderer(this, CodeString);
                SceneMergeRender = new SceneMergeRender(this, CodeString);
                NewRenderComponents = true;
            }

            // Always created and initialized for this instance, because it carries this instance's
            // multisample settings.
            AvatarRenderOrganizer = new AvatarRenderOrganizer(this, CodeString, MSType, MSQuality);

            RenderComponents = new RenderComponent[]
                {
                    LuminanceCalculator,
                    GlowCreator,
                    GlowRender,
                    ShadowTarget,
                    SceneBlurCreator,
                    DepthNFogRenderer,
                    AvatarRenderOrganizer,
                    SceneMergeRender,
                };
            if (NewRenderComponents)
            {
                for (int i = 0; i < RenderComponents.Length; i++)
                {
                    RenderComponents[i].Initialize(BGSize);
                }
            }
            else
            {
                // need to initialize this shit no matter what
                AvatarRenderOrganizer.Initialize(BGSize);
            }
        }
#endregion

#region Primary Render Setup Methods

        /// <summary>
        /// Shadow stage: every draw goes to ShadowTarget, which is first prepared around the given
        /// center.
        /// </summary>
        public override void BeginRender_0_ShadowMap(Vector3Class Center)
        {
            RenderMode = RenderModes.Shadow;
            ShadowTarget.BeginRender(Center);
        }

        /// <summary>
        /// Closes the current scene and switches to Scene mode so reflection draws use the lit
        /// scene passes.
        /// </summary>
        public override void BeginRender_0b_Reflections()
        {
            EndActiveEffects();
            DeviceManager.EndScene();
            RenderMode = RenderModes.Scene;
        }

        /// <summary>
        /// Draws into the given target alone, with slots 1 to 3 unbound, after loading the camera
        /// into the shared effect; color is cleared to ClearColor and depth to 1.
        /// </summary>
        public override void RenderTargetRender_Begin(int RenderTarget, ColorClass ClearColor, CameraInfo Camera, bool Reflection)
        {
            ReflectionActive = true;

            SetEffectPool_Camera(Camera);
            DeviceManager.EffectManager[SharedEffect].CommitChanges();

            DeviceManager.Device.SetRenderTarget(0, QuickTarget(RenderTarget));
            DeviceManager.Device.SetRenderTarget(1, null);
            DeviceManager.Device.SetRenderTarget(2, null);
            DeviceManager.Device.SetRenderTarget(3, null);

            DeviceManager.BeginScene();
            DeviceManager.ClearTargetAndZBuffer(ClearColor, 1);
        }
        /// <summary>
        /// Ends the effects and the scene, calls SetEffectPool_Camera with the shared effect entry,
        /// and clears ReflectionActive.
        /// </summary>
        public override void RenderTargetRender_End()
        {
            EndActiveEffects();

            DeviceManager.EndScene();

            SetEffectPool_Camera(DeviceManager.EffectManager[SharedEffect]);
            ReflectionActive = false;
        }

        /// <summary>
        /// Stage 1: Scene_Position draws go to the position target, cleared to white with depth 1.
        /// The clear color is kept for the avatar pass in stage 2.
        /// </summary>
        public override void BeginRender_1_Scene(ColorClass ClearColor)
        {
            this.ClearColor.SetValue(ClearColor);

            RenderMode = RenderModes.Scene_Position;
            
            DeviceManager.Device.SetRenderTarget(0, QuickTarget(RenderTarget_Position));
            DeviceManager.Device.SetRenderTarget(1, null);
            DeviceManager.Device.SetRenderTarget(2, null);
            DeviceManager.Device.SetRenderTarget(3, null);

            DeviceManager.BeginScene();
            DeviceManager.ClearTargetAndZBuffer(WhiteColor, 1);

            AlphaBlendEnabled = false;
            DeviceManager.AlphaBlendDisable();
        }

        /// <summary>
        /// Turns off all color writes so the following draws only fill the depth buffer in
        /// PreSceneDepthFill mode; it must be paired with EndDepthBufferFill.
        /// </summary>
        public override void BeginDepthBufferFill()
        {
            PreDepthBufferFillMode = RenderMode;
            RenderMode = RenderModes.PreSceneDepthFill;
            Device.RenderState.ColorWriteChannels = ColorWriteChannels.None;
        }

        public override void EndDepthBufferFill()
        {
            RenderMode = PreDepthBufferFillMode;
            Device.RenderState.ColorWriteChannels = ColorWriteChannels.All;
        }
        
        /// <summary>
        /// Stage 2: ends the position pass, uploads lights, turns on multisampling with the
        /// multisampled depth buffer, and draws the queued avatars into the multisampled scene
        /// target before normal scene drawing.
        /// </summary>
        public override void BeginRender_2_SceneRedraw()
        {
            EndActiveEffects();
            DeviceManager.EndScene();

            if (upd8GlobalLight)
            {
                SetGlobalLightEffect();
                upd8GlobalLight = false;
            }
            CommitLights();
            SetUpCameraClipPlanes();

            DeviceManager.MultiSampling = true;
            DeviceManager.Device.DepthStencilBuffer = DepthBuffer_MS;

            //start off drawing avatars
            tempC.SetValue(1, (byte)(ClearColor.R / 4), (byte)(ClearColor.G / 4), (byte)(ClearColor.B / 4));
            AvatarRenderOrganizer.Render(RenderTarget_MSScene, false, tempC);

            RenderMode = RenderModes.Scene;
            AlphaBlendEnabled = false;
            DeviceManager.AlphaBlendDisable();
        }

        /// <summary>
        /// Stage 3: turns multisampling off, rebinds the standard depth buffer and targets the back
        /// buffer; draws in this mode are ignored.
        /// </summary>
        public override void BeginRender_3_Lighting()
        {
            RenderMode = RenderModes.Lighting;

            EndActiveEffects();
            DeviceManager.EndScene();

            DeviceManager.MultiSampling = false;
            DeviceManager.Device.DepthStencilBuffer = DepthBuffer_Standard;

            DeviceManager.Device.SetRenderTarget(0, null);
            DeviceManager.Device.SetRenderTarget(1, null);
            DeviceManager.Device.SetRenderTarget(2, null);
            DeviceManager.Device.SetRenderTarget(3, null);
            
            DeviceManager.BeginScene();

            AlphaBlendEnabled = false;
            DeviceManager.AlphaBlendDisable();
        }

        /// <summary>
        /// Only resets the count; old array contents stay and are overwritten as lights are added.
        /// </summary>
        public override void BeginSetLights()
        {
            TotalLocalLights = 0;
        }

        /// <summary>
        /// With four slots, a fifth AddLight before the next BeginSetLights is ignored without an
        /// error.
        /// </summary>
        public override void AddLight(LightClass Light)
        {
            if (TotalLocalLights >= MaxLights)
                return;

            SetLight(TotalLocalLights, Light);
            TotalLocalLights++;
        }

        public override void RenderLight(int MeshID, LightClass Light, MatrixClass MeshTransform)
        {
        }

        public override void RenderLight(ShaderInfo ShaderInfo, LightClass LightInfo, MatrixClass RenderWorld)
        {
        }

        /// <summary>
        /// Defers pushing the global light to the shader until the next scene redraw.
        /// </summary>
        public override void SetGlobalLight(LightClass NewGlobalLight)
        {
            base.SetGlobalLight(NewGlobalLight);

            upd8GlobalLight = true;
        }

        /// <summary>
        /// Copies one light into slot Index. Colors are scaled by PowerMultiplier × ExtraMultiplier
        /// / 255, so multipliers 1 and 2 turn Diffuse.R 255 into 2.0.
        /// </summary>
        private void SetLight(int Index, LightClass LightInfo)
        {
            float divided = LightInfo.PowerMultiplier * LightInfo.ExtraMultiplier / 255.0f;

            Light_Positions[Index].X = LightInfo.Position.X;
            Light_Positions[Index].Y = LightInfo.Position.Y;
            Light_Positions[Index].Z = LightInfo.Position.Z;

            Light_Ambients[Index].X = divided * LightInfo.Ambient.R;
            Light_Ambients[Index].Y = divided * LightInfo.Ambient.G;
            Light_Ambients[Index].Z = divided * LightInfo.Ambient.B;

            Light_Diffuses[Index].X = divided * LightInfo.Diffuse.R;
            Light_Diffuses[Index].Y = divided * LightInfo.Diffuse.G;
            Light_Diffuses[Index].Z = divided * LightInfo.Diffuse.B;

            Light_Speculars[Index].X = divided * LightInfo.Specular.R;
            Light_Speculars[Index].Y = divided * LightInfo.Specular.G;
            Light_Speculars[Index].Z = divided * LightInfo.Specular.B;

            Light_Attenuations[Index].X = LightInfo.Attenuation[0];
            Light_Attenuations[Index].Y = LightInfo.Attenuation[1];
            Light_Attenuations[Index].Z = LightInfo.Attenuation[2];

            Light_Directions[Index].X = LightInfo.Direction.X;
            Light_Directions[Index].Y = LightInfo.Direction.Y;
            Light_Directions[Index].Z = LightInfo.Direction.Z;

            Light_AreaRadii[Index] = LightInfo.AreaRadius;
            Light_IsDirectionals[Index] = LightInfo.IsDirectional ? 1 : 0;

            Light_AnglesMaxs[Index] = LightInfo.AngleMax;
            // The minimum angle is clamped to the maximum, so AngleMin 40 with AngleMax 30 stores
            // 30.
            Light_AnglesMins[Index] = Math.Min(LightInfo.AngleMin, LightInfo.AngleMax);
        }
#endregion

#region Lights Imparted as the Global Shader Variables

        /// <summary>
        /// Cached handles to the shared effect's light arrays; they are filled together by
        /// GetLightParamaters, and only Positions is checked to decide whether to fetch them.
        /// </summary>
        private EffectParameter SharedLightEffect_Positions = null,
            SharedLightEffect_Ambients = null,
            SharedLightEffect_Diffuses = null,
            SharedLightEffect_Speculars = null,
            SharedLightEffect_Attenuations = null,
            SharedLightEffect_AreaRadii = null,
            SharedLightEffect_IsDirectionals = null,
            SharedLightEffect_Directions = null,
            SharedLightEffect_AngleMaxs = null,
            SharedLightEffect_AngleMins = null;

        private void GetLightParamaters()
        {
            SharedLightEffect_Positions = DeviceManager.EffectManager[SharedEffect].Effect.Parameters["Light_Positions"];
            SharedLightEffect_Ambients = DeviceManager.EffectManager[SharedEffect].Effect.Parameters["Light_Ambients"];
            SharedLightEffect_Diffuses = DeviceManager.EffectManager[SharedEffect].Effect.Parameters["Light_Diffuses"];
            SharedLightEffect_Speculars = DeviceManager.EffectManager[SharedEffect].Effect.Parameters["Light_Speculars"];
            SharedLightEffect_Attenuations = DeviceManager.EffectManager[SharedEffect].Effect.Parameters["Light_Attenuations"];
            SharedLightEffect_AreaRadii = DeviceManager.EffectManager[SharedEffect].Effect.Parameters["Light_AreaRadii"];
            SharedLightEffect_IsDirectionals = DeviceManager.EffectManager[SharedEffect].Effect.Parameters["Light_IsDirectionals"];
            SharedLightEffect_Directions = DeviceManager.EffectManager[SharedEffect].Effect.Parameters["Light_Directions"];
            SharedLightEffect_AngleMaxs = DeviceManager.EffectManager[SharedEffect].Effect.Parameters["Light_AngleMaxs"];
            SharedLightEffect_AngleMins = DeviceManager.EffectManager[SharedEffect].Effect.Parameters["Light_AngleMins"];
        }

        /// <summary>
        /// Uploads all ten light arrays when at least one light is set; with zero lights nothing is
        /// uploaded and the shader keeps its previous values.
        /// </summary>
        protected void CommitLights()
        {
            if (SharedLightEffect_Positions == null)
                GetLightParamaters();
            if (TotalLocalLights > 0)
            {
                SharedLightEffect_Positions.SetValue(Light_Positions);
                SharedLightEffect_Ambients.SetValue(Light_Ambients);
                SharedLightEffect_Diffuses.SetValue(Light_Diffuses);
                SharedLightEffect_Speculars.SetValue(Light_Speculars);
                SharedLightEffect_Attenuations.SetValue(Light_Attenuations);
                SharedLightEffect_AreaRadii.SetValue(Light_AreaRadii);
                SharedLightEffect_IsDirectionals.SetValue(Light_IsDirectionals);
                SharedLightEffect_Directions.SetValue(Light_Directions);
                SharedLightEffect_AngleMaxs.SetValue(Light_AnglesMaxs);
                SharedLightEffect_AngleMins.SetValue(Light_AnglesMins);
            }
        }
#endregion

        /// <summary>
        /// Stage 4: when depth blur or fog is on, optionally blurs the multisampled scene, then
        /// combines scene, position and blur into the DepthNFog target. It then clears the alpha
        /// target to NoColor with depth 1 and draws avatar positions into it, ready for the
        /// alpha-blended stage.
        /// </summary>
        public override void BeginRender_4_Splatter()
        {
            EndActiveEffects();
            DeviceManager.EndScene();

            AlphaMergeActive = false;

            int PreMergeRT = RenderTarget_MSScene;

            DepthNFogActive = CurrentDepthBlur.Enable || CurrentFog.Enable;
            
            if (DepthNFogActive)
            {
                if (CurrentDepthBlur.Enable)
                    SceneBlurCreator.Render(PreMergeRT);

                DepthNFogRenderer.Render(PreMergeRT, RenderTarget_Position,
                    SceneBlurCreator.SceneBlurTexture, RenderTarget_DepthNFog, true);
            }

            // Ends the effects and the scene again before switching to the alpha target.
            EndActiveEffects();
            DeviceManager.EndScene();
            DeviceManager.Device.SetRenderTarget(0, QuickTarget(RenderTarget_Alpha));
            DeviceManager.Device.SetRenderTarget(1, null);
            DeviceManager.Device.SetRenderTarget(2, null);
            DeviceManager.Device.SetRenderTarget(3, null);
            DeviceManager.BeginScene();
            DeviceManager.ClearTargetAndZBuffer(NoColor, 1);

            AvatarRenderOrganizer.RenderAvatarPositions();

            AlphaBlendEnabled = false;
            DeviceManager.AlphaBlendDisable();

            if (FullAlphaLighting)
                DeviceManager.EffectManager[SharedEffect].SetValue("PreMultiplyAlpha", true);
        }

        /// <summary>
        /// Stage 5: alpha-blended draws go into the alpha target opened in stage 4; blending starts
        /// off so PrepAlpha turns it on with the right factors.
        /// </summary>
        public override void BeginRender_5_AlphaBlendedScene()
        {
            RenderMode = RenderModes.AlphaBlendedScene;

            AlphaBlendEnabled = false;
            DeviceManager.AlphaBlendDisable();
        }

        /// <summary>
        /// Stage 6: draws in this mode sample the scene image through their warp shader.
        /// </summary>
        public override void BeginRender_6_FinalImageWarping()
        {
            RenderMode = RenderModes.ImageWarp;
            AlphaBlendEnabled = false;
            DeviceManager.AlphaBlendDisable();
        }

        /// <summary>
        /// Stage 7: picks the latest scene image. It starts from the multisampled scene, uses
        /// DepthNFog if stage 4 ran it, and then merges in the alpha target if anything was
        /// alpha-drawn. With fog on and no alpha draws, DepthNFog goes straight to HDR. The result
        /// goes through HDR luminance and glow or is copied to the back buffer; later draws are
        /// Post.
        /// </summary>
        public override void BeginRender_7_PostRendering()
        {
            EndActiveEffects();
            DeviceManager.EndScene();

            if (FullAlphaLighting)
                DeviceManager.EffectManager[SharedEffect].SetValue("PreMultiplyAlpha", false);

            AlphaBlendEnabled = false;
            DeviceManager.AlphaBlendDisable();

            int PreHDRTarget = RenderTarget_MSScene;
            if (DepthNFogActive)
            {
                PreHDRTarget = RenderTarget_DepthNFog;
            }
            if (AlphaMergeActive)
            {
                SceneMergeRender.Render(PreHDRTarget, RenderTarget_Alpha,
                    RenderTarget_FinalMerge, true);
                PreHDRTarget = RenderTarget_FinalMerge;
            }
            
            if (HDREnabled)
            {
                LuminanceCalculator.Render(PreHDRTarget);
                GlowCreator.Render(PreHDRTarget, LuminanceCalculator.FinalLuminanceTexture);
                GlowRender.Render(PreHDRTarget, LuminanceCalculator.FinalLuminanceTexture, GlowCreator.GlowBlurTexture, true);
            }
            else
            {
                // Without HDR, the chosen image is copied to the back buffer with Decode on, after
                // clearing it to black.
                DeviceManager.Device.SetRenderTarget(0, null);
                DeviceManager.Device.SetRenderTarget(1, null);
                DeviceManager.Device.SetRenderTarget(2, null);
                DeviceManager.Device.SetRenderTarget(3, null);
                DeviceManager.BeginScene();
                DeviceManager.ClearTargetAndZBuffer(BlackColor, 1);

                DeviceManager.EffectManager[RedrawShader.EffectID].SetValue("IsPos", false);
                DeviceManager.EffectManager[RedrawShader.EffectID].SetValue("Decode", true);
                RedrawShader.BaseTextureID = PreHDRTarget;
                RedrawShader.TextureUpdate = true;
                PostProcessRender(RedrawShader, FullScreenRenderWorld);
                // The world matrix is set again on the next full-screen redraw.
                RedrawShader.WorldUpdate = true;
                // Keeps later redraws from updating the alpha state.
                RedrawShader.AlphaUpdate = false;
            }
            RenderMode = RenderModes.Post;

            // Debug views are drawn over the finished image.
            if (DebugRenderMode != DebugRenderModes.None)
                DebugRender();
        }

        /// <summary>
        /// Skips every scene stage and draws Post objects directly to the back buffer.
        /// </summary>
        public override void BeginRender_StraightToPostRendering()
        {
            RenderMode = RenderModes.Post;

            DeviceManager.Device.SetRenderTarget(0, null);
            DeviceManager.Device.SetRenderTarget(1, null);
            DeviceManager.Device.SetRenderTarget(2, null);
            DeviceManager.Device.SetRenderTarget(3, null);
            DeviceManager.BeginScene();
        }
        /// <summary>
        /// Same as the parameterless overload, then clears the back buffer's color to the given
        /// value.
        /// </summary>
        public override void BeginRender_StraightToPostRendering(ColorClass ClearColor)
        {
            BeginRender_StraightToPostRendering();
            DeviceManager.ClearTarget(ClearColor);
        }

        public override void EndRender()
        {
            EndActiveEffects();
            DeviceManager.EndScene();
            base.EndRender();
        }

        /// <summary>
        /// Copies the multisampled scene to the current target with Decode off, after a black
        /// clear.
        /// </summary>
        private void RedrawMSTexture()
        {
            DeviceManager.ClearTargetAndZBuffer(BlackColor, 1);
            DeviceManager.EffectManager[RedrawShader.EffectID].SetValue("IsPos", false);
            DeviceManager.EffectManager[RedrawShader.EffectID].SetValue("Decode", false);
            RedrawShader.BaseTextureID = RenderTarget_MSScene;
            PostProcessRender(RedrawShader, FullScreenRenderWorld);
            RedrawShader.WorldUpdate = true;
            RedrawShader.TextureUpdate = true;
            RedrawShader.AlphaUpdate = false;
        }

        /// <summary>
        /// Shadow information sharing
        /// </summary>
        public override void SetShadowMap(Vector3Class ShadowLightPosition, Vector3Class ShadowMapDimensions)
        {
            // ShadowTarget is static, so every renderer instance reads and writes the same shadow
            // map settings.
            ShadowTarget.SetShadowMap(ShadowLightPosition, ShadowMapDimensions);
        }

        public override void GetShadowMap(Vector3Class Result_ShadowLightPosition, Vector3Class Result_ShadowMapDimensions)
        {
            ShadowTarget.GetShadowMap(Result_ShadowLightPosition, Result_ShadowMapDimensions);
        }

        /// <summary>
        /// Clears the current target and shows one intermediate texture full screen, chosen by
        /// DebugRenderMode. IsPos is on only for the position target, and Decode is on for targets
        /// in the scene format; any other mode returns after the clear.
        /// </summary>
        private void DebugRender()
        {
            DeviceManager.ClearTargetAndZBuffer(BlackColor, 1);
            int ID = -1;
            bool DebugUsesHDR = false;
            bool Decode = false;
            switch (DebugRenderMode)
            {
                case DebugRenderModes.ShadowMap:
                    ID = ShadowTarget.ShadowMapTexture;
                    break;
                case DebugRenderModes.Position:
                    ID = RenderTarget_Position;
                    DebugUsesHDR = true;
                    break;
                case DebugRenderModes.Scene_1_LightBlended:
                    ID = RenderTarget_MSScene;
                    Decode = true;
                    break;
                case DebugRenderModes.LuminanceI:
                    ID = LuminanceCalculator.InitialLuminanceTexture;
                    break;
                case DebugRenderModes.LuminanceFLast:
                    ID = LuminanceCalculator.LastLuminanceTexture;
                    break;
                case DebugRenderModes.LuminanceF:
                    ID = LuminanceCalculator.FinalLuminanceTexture;
                    break;
                case DebugRenderModes.Glow:
                    ID = GlowCreator.GlowTexture;
                    Decode = true;
                    break;
                case DebugRenderModes.GlowBlur0:
                    ID = GlowCreator.GlowBlurTexture0;
                    Decode = true;
                    break;
                case DebugRenderModes.GlowBlur:
                    ID = GlowCreator.GlowBlurTexture;
                    Decode = true;
                    break;
                case DebugRenderModes.AlphaBlend:
                    ID = RenderTarget_Alpha;
                    break;
                case DebugRenderModes.Scene_4_DepthNFog:
                    ID = RenderTarget_DepthNFog;
                    Decode = true;
                    break;
                case DebugRenderModes.Scene_6_Warped:
                    // Uses the same source that BeginRender_7_PostRendering passed on for this
                    // frame.
                    if (AlphaMergeActive)
                        ID = RenderTarget_FinalMerge;
                    else if (DepthNFogActive)
                        ID = RenderTarget_DepthNFog;
                    else
                        ID = RenderTarget_MSScene;
                    Decode = true;
                    break;
                case DebugRenderModes.SceneBlur0:
                    ID = SceneBlurCreator.SceneBlurTexture0;
                    Decode = true;
                    break;
                case DebugRenderModes.SceneBlur:
                    ID = SceneBlurCreator.SceneBlurTexture;
                    Decode = true;
                    break;
                default:
                    return;
            }            

            DeviceManager.EffectManager[RedrawShader.EffectID].SetValue("IsPos", DebugUsesHDR);
            DeviceManager.EffectManager[RedrawShader.EffectID].SetValue("Decode", Decode);
            RedrawShader.BaseTextureID = ID;
            RedrawShader.WorldUpdate = true;
            RedrawShader.TextureUpdate = true;
            PostProcessRender(RedrawShader, FullScreenRenderWorld);
            RedrawShader.AlphaUpdate = false;
        }

        /// <summary>
        /// Resizes the components and targets, then rebuilds the multisampled depth buffer at the
        /// new BGSize. The standard buffer is bound before the multisampled one is disposed, so the
        /// device never holds a disposed buffer.
        /// </summary>
        protected override void TrueResize()
        {
            // first we "resize" our assets
            for (int i = 0; i < RenderComponents.Length; i++)
            {
                RenderComponents[i].Resize(ResizeRequest);
            }
            DeviceManager.Device.DepthStencilBuffer = DepthBuffer_Standard;
            DepthBuffer_MS.Dispose();
            DeviceManager.TextureManager[RenderTarget_MSScene].AsRenderTarget.Resize(ResizeRequest);
            DeviceManager.TextureManager[RenderTarget_DepthNFog].AsRenderTarget.Resize(ResizeRequest);
            DeviceManager.TextureManager[RenderTarget_Position].AsRenderTarget.Resize(ResizeRequest);
            DeviceManager.TextureManager[RenderTarget_Alpha].AsRenderTarget.Resize(ResizeRequest);
            DeviceManager.TextureManager[RenderTarget_FinalMerge].AsRenderTarget.Resize(ResizeRequest);

            base.TrueResize();

            // Read after base.TrueResize, so the format and the stored standard buffer match the
            // device's current depth buffer.
            DepthFormat DepthStencilFormat = Device.DepthStencilBuffer.Format;
            DepthBuffer_MS = new DepthStencilBuffer(Device,
                BGSize.Width, BGSize.Height, DepthStencilFormat, MSType, MSQuality);
            DepthBuffer_Standard = DeviceManager.Device.DepthStencilBuffer;
        }
#endregion
    }
}
