/*
 * Three post-process stages share one pattern: each builds full-screen ShaderInfo passes in
 * Initialize, raises their World, Texture and Alpha update flags in OnReset, and lowers those
 * flags after each PostProcessRender. AvatarRenderOrganizer collects avatars through AddAvatar.
 * Its Render swaps that queue in, draws the avatars into their own target, lays down their depth
 * in the result target and composites the avatar texture over it. LuminanceCalculator turns a
 * scene texture into luminance and shrinks it by quarters to a 1x1 value, which the shader can
 * blend with the previous frame's value. EdgeBlurer runs one pass that combines an edge-detect
 * texture with a scene texture into a result target. Render targets 1 to 3 are set to null before
 * each pass, so only target 0 receives output.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;
using MadMan3D.Rendering.DeviceManager;
using MadMan3D.Rendering.DeviceManager.MadTextureManager;
using Base3DWrappers;
using MadMan3D.Definitions.MadShaders;
using CullMode = MadMan3D.Definitions.MadShaders.CullMode;
using MadMan3D.Definitions;

namespace MadMan3D.Rendering
{
    /// <summary>
    /// Double-buffered avatar queue. AddAvatar writes into Avatars_Next during a frame, and Render
    /// swaps the two lists. The entries added since the previous Render are drawn, while later
    /// additions go into the other list.
    /// </summary>
    public  class AvatarRenderOrganizer:RenderComponent
    {
        /// <summary>
        /// MSType and MSQuality are kept for Initialize, which passes them to the avatar render
        /// target it creates.
        /// </summary>
        public AvatarRenderOrganizer(MadRendererBase MadRendererBase, String CodeString, MultiSampleType MSType, int MSQuality)
            : base(MadRendererBase,CodeString) 
        {
            this.MSType = MSType;
            this.MSQuality = MSQuality;
        }

        private const SurfaceFormat AvatarTargetFormat = SurfaceFormat.Color;

        private ShaderInfo RedrawAvatarShader;//should share these, but they are used differently

        private MultiSampleType MSType;
        private int MSQuality;

        /// <summary>
        /// Texture-manager handle of the avatar colour target. It stays -1 until Initialize creates
        /// the target, and Resize keeps the same handle.
        /// </summary>
        public int AvatarTexture = -1;

        /// <summary>
        /// Avatars is read by Render and Avatars_Next is filled by AddAvatar. Entries are reused
        /// across frames rather than recreated, so a slot past the current index can still hold
        /// references from an older frame.
        /// </summary>
        private List<AvatarInfo> Avatars;
        private List<AvatarInfo> Avatars_Next;

        /// <summary>
        /// Holds the arguments of one AddAvatar call until the Render that draws it.
        /// </summary>
        private class AvatarInfo
        {
            public AvatarRenderer AvatarRenderer;
            public List<Matrix> Bones_Render;
            public AvatarExpression AvatarExpression;
            public Vector3Class AvatarPosition;
        }

        /// <summary>
        /// Index of the last filled slot, or -1 when the queue is empty; three AddAvatar calls
        /// leave AvatarIndex_Next at 2, meaning three avatars.
        /// </summary>
        private int AvatarIndex = -1;
        private int AvatarIndex_Next = -1;
        /// <summary>
        /// Creates the screen-sized avatar target, a full-screen redraw pass with no lighting or
        /// depth writes, and four preallocated slots in each queue. OnReset then raises the
        /// shader's update flags for its first draw.
        /// </summary>
        public override void Initialize(SizeClass Size)
        {

            AvatarTexture = CreateRenderTargetTexture("_AvatarTexture_" + this.CodeString, Size.Width, Size.Height, 1, AvatarTargetFormat, null, MSType, MSQuality);

            //shader info

            this.RedrawAvatarShader = new ShaderInfo();
            this.RedrawAvatarShader.CullMode = CullMode.None;
            this.RedrawAvatarShader.Effect = StandardShaders.AvatarRedraw;
            this.RedrawAvatarShader.LightingOn = false;
            this.RedrawAvatarShader.MaterialStruct.Diffuse.SetAs_White();
            this.RedrawAvatarShader.MeshPrimitive = MadMan3D.Definitions.MadMesh.MadPrimitives.Fullscreen;
            this.RedrawAvatarShader.ZBuffer = ZBuffer.DoNotWrite;
            this.RedrawAvatarShader.Initialize(this.MadRendererBase);

            // Four slots per list are preallocated. AddAvatar appends more when a frame queues a
            // fifth or later avatar, and since the lists swap, either list can grow.
            Avatars = new List<AvatarInfo>(4);
            Avatars_Next = new List<AvatarInfo>(4);
            for (int a = 0; a < 4; a++)
            {
                Avatars.Add(new AvatarInfo());
                Avatars_Next.Add(new AvatarInfo());
            }

            OnReset();
        }


        /// <summary>
        /// Only the avatar target depends on screen size, so it is resized in place under the same
        /// handle.
        /// </summary>
        public override void Resize(SizeClass Size)
        {
            DeviceManager.TextureManager.Resize(AvatarTexture, DeviceManager.Device, Size.Width, Size.Height);
        }

        /// <summary>
        /// Raised flags mark the redraw pass as not yet drawn since the reset; Render lowers them
        /// after its composite.
        /// </summary>
        public override void OnReset()
        {
            this.RedrawAvatarShader.WorldUpdate = true;
            this.RedrawAvatarShader.TextureUpdate = true;
            this.RedrawAvatarShader.AlphaUpdate = true;
        }

        /// <summary>
        /// With EndScene false, the scene on the result target stays open so the caller can keep
        /// drawing into it. Multisampling is switched back on at the end whether or not any avatars
        /// were drawn.
        /// </summary>
        public void Render(int ResultTarget, Boolean EndScene,ColorClass ClearColor)
        {
            //swap for render
            List<AvatarInfo> templist = this.Avatars;
            // The swap comes before drawing: what AddAvatar queued since the previous Render
            // becomes current, and the next queue restarts empty at -1. Calling AddAvatar twice
            // for the same frame without a Render in between appends both to one queue.
            this.Avatars = this.Avatars_Next;
            this.Avatars_Next = templist;
            this.AvatarIndex = this.AvatarIndex_Next;
            this.AvatarIndex_Next = -1;

            //only render if we have avatars
            if (AvatarIndex >= 0)
            {
                // First pass: every queued avatar is drawn in colour into the off-screen avatar
                // target. The target is cleared to NoColor, with its depth cleared to 1.
                DeviceManager.Device.SetRenderTarget(0, MadRendererBase.QuickTarget(AvatarTexture));
                DeviceManager.Device.SetRenderTarget(1, null);
                DeviceManager.Device.SetRenderTarget(2, null);
                DeviceManager.Device.SetRenderTarget(3, null);

                this.DeviceManager.BeginScene();
                this.DeviceManager.ClearTargetAndZBuffer(MadRendererBase.NoColor, 1);

                //render avatars
                for (int a = 0; a <= AvatarIndex; a++)
                {
                    // A failing avatar is written to the console and skipped, so the rest of the
                    // queue still draws and the scene is still ended.
                    try
                    {
                        Avatars[a].AvatarRenderer.Draw(Avatars[a].Bones_Render, Avatars[a].AvatarExpression);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.ToString());//drawing this avatar caused an error.. skip this one
                    }
                }

                // The off-screen pass is closed, effects first and then the scene, before target 0
                // is switched to the result target.
                MadRendererBase.EndActiveEffects();
                this.DeviceManager.EndScene();
            }

            // Second pass goes to the caller's result target, cleared to ClearColor. This runs
            // even with an empty queue, so Render always leaves the result target cleared.
            DeviceManager.Device.SetRenderTarget(0, MadRendererBase.QuickTarget(ResultTarget));
            DeviceManager.Device.SetRenderTarget(1, null);
            DeviceManager.Device.SetRenderTarget(2, null);
            DeviceManager.Device.SetRenderTarget(3, null);

            this.DeviceManager.BeginScene();
            this.DeviceManager.ClearTargetAndZBuffer(ClearColor, 1);



            if (AvatarIndex >= 0)
            {             
                // Multisampling stays off until the last line of Render, so both the depth-only
                // draw and the full-screen composite run without it.
                DeviceManager.MultiSampling=false;//turn off multisampling if on

                //render avatar positions first
                RenderAvatarPositions();

                // The colour target from the first pass becomes the redraw shader's input. One
                // full-screen pass then composites it over the result target, where
                // RenderAvatarPositions has just written the avatars' depth.
                DeviceManager.EffectManager[RedrawAvatarShader.EffectID].SetValue("AvatarTexture", MadRendererBase.QuickTex(AvatarTexture));
                MadRendererBase.PostProcessRender(RedrawAvatarShader, MadMan3D.Rendering.MadRendererBase.FullScreenRenderWorld);
                // These flags are only true on the first composite after Initialize or OnReset;
                // later frames leave them false.
                RedrawAvatarShader.WorldUpdate = false;
                RedrawAvatarShader.TextureUpdate = false;
                RedrawAvatarShader.AlphaUpdate = false;
            }

            //ALWAYS CLEAR ACTIVE EFFECT!
            MadRendererBase.EndActiveEffects();

            if (EndScene==true)
            {
                this.DeviceManager.EndScene();
            }

           DeviceManager.MultiSampling=true;//turn on multisampling again if its off
        }

        /// <summary>
        /// Draws the current queue again into whatever target is bound, with colour writes disabled
        /// so only depth changes. It reads AvatarIndex as set by the most recent Render swap. Each
        /// draw's exception is caught inside the loop, so colour writes are always restored to All
        /// at the end.
        /// </summary>
        public void RenderAvatarPositions()
        {
            //render avatars without color writes... so we can use depth values from this
            //rgb isnt used
            DeviceManager.Device.RenderState.ColorWriteChannels = ColorWriteChannels.None;
           
            //render avatars
            for (int a = 0; a <= AvatarIndex; a++)
            {
                try
                {
                    Avatars[a].AvatarRenderer.Draw(Avatars[a].Bones_Render, Avatars[a].AvatarExpression);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());//drawing this avatar caused an error.. skip this one
                }
            }

            this.DeviceManager.Device.RenderState.ColorWriteChannels = ColorWriteChannels.All;
        }

        /// <summary>
        /// Queues one avatar for the next Render. The bones list and the renderer are stored as
        /// references, so changes the caller makes to them before Render appear in the draw.
        /// </summary>
        public void AddAvatar(AvatarRenderer AvatarRenderer, List<Matrix> Bones_Render, AvatarExpression AvatarExpression, Vector3Class AvatarPosition)
        {
            this.AvatarIndex_Next++;
            // Grows the list when the index runs past the existing slots. On a list of 4, the
            // fifth call reaches index 4 and appends one entry.
            if (this.AvatarIndex_Next >= Avatars_Next.Count)
            {
                Avatars_Next.Add(new AvatarInfo());
            }
            Avatars_Next[AvatarIndex_Next].AvatarExpression = AvatarExpression;
            Avatars_Next[AvatarIndex_Next].AvatarPosition = AvatarPosition;
            Avatars_Next[AvatarIndex_Next].AvatarRenderer = AvatarRenderer;
            Avatars_Next[AvatarIndex_Next].Bones_Render = Bones_Render;
        }

    }


    /// <summary>
    /// Computes one luminance value from a scene texture. A full-screen luminance pass comes first,
    /// then a chain of square targets each a quarter the side of the one before, then a 1x1 pass
    /// that can also read the previous frame's 1x1 result.
    /// </summary>
    public class LuminanceCalculator : RenderComponent
    {
        public LuminanceCalculator(MadRendererBase MadRendererBase, String CodeString)
            : base(MadRendererBase, CodeString) 
        { 
            
        }

        private const SurfaceFormat LuminanceTargetFormat = SurfaceFormat.Single;

        /// <summary>
        /// Two 1x1 targets used in ping-pong. After the first frame, DownSizeLuminance swaps these
        /// handles on every Render, so FinalLuminanceTexture holds the newest value and
        /// LastLuminanceTexture the one before. Read the handle after Render rather than caching
        /// it.
        /// </summary>
        public int FinalLuminanceTexture = -1;//use this externally!
        public int LastLuminanceTexture = -1;

        public int InitialLuminanceTexture = -1;
        /// <summary>
        /// Parallel arrays holding the handle and side length of each downscale target, largest
        /// first.
        /// </summary>
        private int[] DownScaleTextures;
        private int[] DownScaleSizes;
        /// <summary>
        /// Screen size recorded by the last CreateSizeChain. It gives the source dimensions of the
        /// first downscale pass.
        /// </summary>
        private SizeClass LuminanceTargetSize;

        public int LuminanceTexture { get { return FinalLuminanceTexture; } }

        /// <summary>
        /// These casts assume each handle refers to a MadRenderTarget. FinalLuminanceTarget follows
        /// whichever handle currently holds the Final role.
        /// </summary>
        private RenderTarget2D InitialLuminanceTarget { get { return ((MadRenderTarget)this.DeviceManager.TextureManager[InitialLuminanceTexture]).RenderTarget; } }
        private RenderTarget2D FinalLuminanceTarget { get { return ((MadRenderTarget)this.DeviceManager.TextureManager[FinalLuminanceTexture]).RenderTarget; } }
        private RenderTarget2D DownScaleTarget(int i) { return ((MadRenderTarget)this.DeviceManager.TextureManager[DownScaleTextures[i]]).RenderTarget; }

        private ShaderInfo LuminanceShader;
        private ShaderInfo DownSizeShader;

        /// <summary>
        /// Creates the targets and both full-screen shaders and builds the downscale chain. The
        /// closing OnReset makes the first Render start without a previous luminance value.
        /// </summary>
        public override void Initialize(SizeClass Size)
        {
            //initial luminance target
            InitialLuminanceTexture = CreateRenderTargetTexture("_InitialLuminanceTexture_" + this.CodeString, Size.Width, Size.Height, 1, LuminanceTargetFormat);
            FinalLuminanceTexture = CreateRenderTargetTexture("_FinalLuminanceTexture0_" + this.CodeString, 1, 1, 1, LuminanceTargetFormat);
            LastLuminanceTexture = CreateRenderTargetTexture("_FinalLuminanceTexture1_" + this.CodeString, 1, 1, 1, LuminanceTargetFormat); 

            this.LuminanceShader = new ShaderInfo();
            LuminanceShader.CullMode = CullMode.None;
            LuminanceShader.Effect = StandardShaders.Luminance;
            LuminanceShader.LightingOn = false;
            LuminanceShader.MeshPrimitive = MadMan3D.Definitions.MadMesh.MadPrimitives.Fullscreen;
            LuminanceShader.ZBuffer = ZBuffer.DoNotWrite;
            LuminanceShader.Initialize(this.MadRendererBase);

            this.DownSizeShader = new ShaderInfo();
            DownSizeShader.CullMode = CullMode.None;
            DownSizeShader.Effect = StandardShaders.DownSize;
            DownSizeShader.LightingOn = false;
            DownSizeShader.MeshPrimitive = MadMan3D.Definitions.MadMesh.MadPrimitives.Fullscreen;
            DownSizeShader.ZBuffer = ZBuffer.DoNotWrite;
            DownSizeShader.Initialize(this.MadRendererBase);

            this.CreateSizeChain(Size);

            this.OnReset();
        }

        /// <summary>
        /// The downscale chain's size and length depend on the screen, so it is freed and rebuilt
        /// rather than resized. OnReset then drops the luminance history.
        /// </summary>
        public override void Resize(SizeClass Size)
        {
            DeviceManager.TextureManager.Resize(InitialLuminanceTexture, DeviceManager.Device, Size.Width, Size.Height);
            // The luminance targets stay 1x1 regardless of screen size.
            DeviceManager.TextureManager.Resize(FinalLuminanceTexture, DeviceManager.Device, 1, 1);
            DeviceManager.TextureManager.Resize(LastLuminanceTexture, DeviceManager.Device, 1, 1);

            for (int a = 0; a < DownScaleTextures.Length; a++)
            {
                this.MadRendererBase.FreeTexture(DownScaleTextures[a]);
            }
            DownScaleTextures = null;
            this.DeviceManager.SubManagement_DisposalCheck();

            this.CreateSizeChain(Size);

            this.OnReset();
        }


        /// <summary>
        /// The first side is the smallest power of four at or above min(width, height)/16, never
        /// below 4, and each later target quarters it down to 4. For 1280x720, TargetSize = min(80,
        /// 45) = 45 and s goes 4, 16, 64 with count 3, giving sides 64, 16 and 4. For 32x32,
        /// TargetSize is 2, the loop never runs, and the chain is a single 4x4 target.
        /// </summary>
        private void CreateSizeChain(SizeClass Size)
        {
            //create downscaling texture array
            int count = 1;
            int TargetSize = Math.Min(Size.Width / 16, Size.Height / 16);//really, we only need to downscale to 16 pixels
            int s = 4;
            while (s < TargetSize)
            {
                s *= 4;
                count++;
            }
            DownScaleTextures = new int[count];
            DownScaleSizes = new int[count];
            for (int a = 0; a < count; a++)
            {
                // s is divided after each creation, so index 0 is the largest target and the last
                // one is always 4x4.
                DownScaleTextures[a] = this.MadRendererBase.CreateRenderTargetTexture("_DownScaleTextures" + a + "_" + this.CodeString, s, s, 1, LuminanceTargetFormat);
                DownScaleSizes[a] = s;
                s /= 4;
            }

            this.LuminanceTargetSize = new SizeClass(Size.Width, Size.Height);
        }

        /// <summary>
        /// Besides raising the shader update flags, clearing LuminanceInitialized makes the next
        /// DownSizeLuminance skip the handle swap and skip passing the previous value.
        /// </summary>
        public override void OnReset()
        {

            this.LuminanceShader.TextureUpdate = true;
            this.LuminanceShader.WorldUpdate = true;
            this.LuminanceShader.AlphaUpdate = true;

            this.DownSizeShader.TextureUpdate = true;
            this.DownSizeShader.WorldUpdate = true;
            this.DownSizeShader.AlphaUpdate = true;

            this.LuminanceInitialized = false;
        }

        #region Luminance


        /// <summary>
        /// Binds the initial target, clears it to black, gives the luminance shader the scene
        /// texture and runs the chain. The scene begun here is ended by the first loop pass of
        /// DownSizeLuminance, and the EndScene at the bottom closes the final 1x1 pass.
        /// </summary>
        public void Render(Int32 Scene_Texture)
        {
            
            DeviceManager.Device.SetRenderTarget(0, InitialLuminanceTarget);
            DeviceManager.Device.SetRenderTarget(1, null);
            DeviceManager.Device.SetRenderTarget(2, null);
            DeviceManager.Device.SetRenderTarget(3, null);

            DeviceManager.BeginScene();

            this.DeviceManager.ClearTargetAndZBuffer(MadRendererBase.BlackColor, 1);

            DeviceManager.EffectManager[LuminanceShader.EffectID].SetValue("FinalSceneTexture", this.MadRendererBase.QuickTex(Scene_Texture));

            RenderLuminance();
            DownSizeLuminance();

            MadRendererBase.EndActiveEffects();

            DeviceManager.EndScene();
        }


        private void RenderLuminance()
        {
            MadRendererBase.PostProcessRender(this.LuminanceShader, MadMan3D.Rendering.MadRendererBase.FullScreenRenderWorld);
            this.LuminanceShader.WorldUpdate = false;
            this.LuminanceShader.TextureUpdate = false;
            this.LuminanceShader.AlphaUpdate = false;
        }

        /// <summary>
        /// Static, so one value is shared by every LuminanceCalculator. It is passed to the shader
        /// on each final pass that has a previous value.
        /// </summary>
        public static float LastLuminancePerSecond = 0.54f;
        Boolean LuminanceInitialized = false;

        /// <summary>
        /// Exchanging handles instead of copying pixels turns last frame's result into the Last
        /// input, while the new value overwrites the older target.
        /// </summary>
        void LuminanceTargetSwitch()
        {
            Int32 swap = FinalLuminanceTexture;
            FinalLuminanceTexture = LastLuminanceTexture;
            LastLuminanceTexture = swap;
        }

        /// <summary>
        /// Runs DownScaleTextures.Length + 1 passes. Each chain target reads the initial target or
        /// the chain target before it, and the last pass writes the 1x1 Final target from the 4x4
        /// one. With the 64/16/4 chain the passes are initial to 64, 64 to 16, 16 to 4 and 4 to 1.
        /// </summary>
        private void DownSizeLuminance()
        {
            // No swap on the first frame after a reset, because Last holds no result yet.
            if (LuminanceInitialized == true)
            {
                LuminanceTargetSwitch();
            }

            // Set back to false on every call, because the final pass of the previous call left it
            // true.
            DeviceManager.EffectManager[DownSizeShader.EffectID].SetValue("IsFinalTexture", false);

            Boolean PickFinalTarget = false;
            // Unlike the other components, each pass here begins its own scene on its own target.
            for (int a = 0; a < DownScaleTextures.Length + 1; a++)
            {
                MadRendererBase.EndActiveEffects();//we use the same effect each time, and when we set the source texture, we need to end it first
                DeviceManager.EndScene();//just in case

                if (a < DownScaleTextures.Length)
                {
                    DeviceManager.Device.SetRenderTarget(0, DownScaleTarget(a));
                    this.DestDimensions.SetValue((float)DownScaleSizes[a],(float)DownScaleSizes[a]);
                }
                else
                {
                    DeviceManager.Device.SetRenderTarget(0, FinalLuminanceTarget);
                    this.DestDimensions.SetValue(1.0f,1.0f);
                    PickFinalTarget = true;
                }
                DeviceManager.BeginScene();
                    

                DeviceManager.ClearTargetAndZBuffer(MadRendererBase.BlackColor, 1);
                    
                //downsize shader is the same for all renders, except for these texture vars
                if (a == 0)
                {
                    // The first pass reads the full-screen luminance target with the screen size
                    // as source dimensions. Later passes read the previous square target and its
                    // side length.
                    DeviceManager.EffectManager[DownSizeShader.EffectID].SetValue("PreviousTexture", this.MadRendererBase.QuickTex(this.InitialLuminanceTexture));
                    this.SourceDimensions.SetValue((float)LuminanceTargetSize.Width,(float)LuminanceTargetSize.Height);
                }
                else
                {
                    DeviceManager.EffectManager[DownSizeShader.EffectID].SetValue("PreviousTexture", this.MadRendererBase.QuickTex(this.DownScaleTextures[a - 1]));
                    this.SourceDimensions.SetValue((float)DownScaleSizes[a-1],(float)DownScaleSizes[a-1]);
                }
                DeviceManager.EffectManager[DownSizeShader.EffectID].SetValue("SourceDimensions", this.SourceDimensions);
                DeviceManager.EffectManager[DownSizeShader.EffectID].SetValue("DestDimensions", this.DestDimensions);

                //the shader needs to know when its on the last pass
                if (PickFinalTarget == true)
                {
                    DeviceManager.EffectManager[DownSizeShader.EffectID].SetValue("IsFinalTexture", true);
                    // On the first frame after a reset, the previous texture and rate are not
                    // passed; the frame only marks the history as started, so they are first
                    // passed on the next frame.
                    if (LuminanceInitialized == true)
                    {
                        DeviceManager.EffectManager[DownSizeShader.EffectID].SetValue("LastLuminanceTexture", this.DeviceManager.TextureManager[this.LastLuminanceTexture].Texture);
                        DeviceManager.EffectManager[DownSizeShader.EffectID].SetValue("LastLuminancePerSecond",LastLuminancePerSecond);
                    }
                    else
                    {
                        LuminanceInitialized = true;
                    }
                }


                // The update flags drop after the very first pass. Later passes and frames change
                // only the texture and dimension parameters.
                MadRendererBase.PostProcessRender(this.DownSizeShader, MadMan3D.Rendering.MadRendererBase.FullScreenRenderWorld);
                this.DownSizeShader.WorldUpdate = false;
                this.DownSizeShader.TextureUpdate = false;
                this.DownSizeShader.AlphaUpdate = false;
            }
        }
        #endregion
    }


    /// <summary>
    /// One full-screen pass that combines EdgeDetectTexture and SceneTexture into a result target.
    /// It owns no textures, which is why Resize does nothing.
    /// </summary>
    public class EdgeBlurer : RenderComponent
    {
        public EdgeBlurer(MadRendererBase MadRendererBase,String CodeString)
            : base(MadRendererBase,CodeString) 
        {
            
        }

        private ShaderInfo EdgeBlurShader;//should share these, but they are used differently

        public override void Initialize(SizeClass Size)
        {

            this.EdgeBlurShader = new ShaderInfo();
            this.EdgeBlurShader.CullMode = CullMode.None;
            this.EdgeBlurShader.Effect = StandardShaders.EdgeDetectBlur;
            this.EdgeBlurShader.LightingOn = false;
            this.EdgeBlurShader.MaterialStruct.Diffuse.SetAs_White();
            this.EdgeBlurShader.MeshPrimitive = MadMan3D.Definitions.MadMesh.MadPrimitives.Fullscreen;
            this.EdgeBlurShader.ZBuffer = ZBuffer.DoNotWrite;
            this.EdgeBlurShader.Initialize(this.MadRendererBase);
            this.OnReset();
        }


        public override void Resize(SizeClass Size)
        {
           //no resize action for this component
        }

        public override void OnReset()
        {
            this.EdgeBlurShader.WorldUpdate = true;
            this.EdgeBlurShader.TextureUpdate = true;
            this.EdgeBlurShader.AlphaUpdate = true;
        }


        /// <summary>
        /// The result target is always cleared to black first. With EndScene false, both the active
        /// effect and the scene stay open, and the caller must close them.
        /// </summary>
        public void Render(Int32 EdgeDetectTexture, Int32 SceneTexture,Int32 ResultTarget, Boolean EndScene)
        {
            DeviceManager.Device.SetRenderTarget(0, MadRendererBase.QuickTarget(ResultTarget));
            DeviceManager.Device.SetRenderTarget(1, null);
            DeviceManager.Device.SetRenderTarget(2, null);
            DeviceManager.Device.SetRenderTarget(3, null);

            DeviceManager.BeginScene();
            DeviceManager.ClearTargetAndZBuffer(MadRendererBase.BlackColor, 1);

            //scene and texture textures, then edge blur
            DeviceManager.EffectManager[EdgeBlurShader.EffectID].SetValue("EdgeDetectTexture", MadRendererBase.QuickTex(EdgeDetectTexture));
            DeviceManager.EffectManager[EdgeBlurShader.EffectID].SetValue("SceneTexture", MadRendererBase.QuickTex(SceneTexture));

            EdgeBlurRender();

            //ALWAYS CLEAR ACTIVE EFFECT!!!!   would cause input conflict where effectparameter is bound to both a target and a texture
            if (EndScene == true)
            {
                MadRendererBase.EndActiveEffects();
                DeviceManager.EndScene();
            }
        }

        private void EdgeBlurRender()
        {
            MadRendererBase.PostProcessRender(this.EdgeBlurShader, MadMan3D.Rendering.MadRendererBase.FullScreenRenderWorld);
            this.EdgeBlurShader.WorldUpdate = false;
            this.EdgeBlurShader.TextureUpdate = false;
            this.EdgeBlurShader.AlphaUpdate = false;
        }
    }
}
