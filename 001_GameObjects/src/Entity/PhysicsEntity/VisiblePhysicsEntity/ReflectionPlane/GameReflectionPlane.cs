/*
 * A planar mirror entity that draws a quad with the mirror shader, textured by a render target
 * created for this plane. On each animation-side switch it reflects the active camera across the
 * plane and gathers visible objects for that reflected camera into per-level lists. The
 * render-side switch swaps those lists in and copies the camera and plane, and CreateReflection
 * then draws them into the render target with a clip plane. Serialization adds the reflection
 * resolution and shader after the base data.
 */
using System;
using System.IO;
using Base3DWrappers;
using DrawLevel = MadMan3D.Definitions.MadShaders.DrawOrder;
using MadMan3D.Definitions.MadCamera;
using MadMan3D.Definitions.MadMesh;
using MadMan3D.Definitions.MadShaders;
using MadMan3DPhysics;
using Utilities;
using XNA = Microsoft.Xna.Framework;
using XNAGraphics=Microsoft.Xna.Framework.Graphics;
namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ReflectionPlane
{
    public class GameReflectionPlane : GameVisiblePhysicsEntity
    {
        /// <summary>
        /// Static and shared by every plane; while false, UseDrawOrder rejects every order.
        /// </summary>
        public    static Boolean ReflectionsEnabled = true;
        public ShaderInfo Shader;
        public SizeClass ReflectionResolution;
        /// <summary>
        /// New planes default to a 500×500 target and an unlit white quad drawn in a single pass
        /// with the mirror shader.
        /// </summary>
        public GameReflectionPlane(GameInstance GameInstance) : base(GameInstance)
        {
            PhysicsBody.EmptyOverride = true;
            ReflectionResolution = new SizeClass(500, 500);
            Shader = new ShaderInfo();
            Shader.Effect = StandardShaders.MirrorShader;
            Shader.LightingOn = false;
            Shader.MaterialStruct.Diffuse.SetAs_White();
            Shader.MeshPrimitive = MadPrimitives.Quad;
            Shader.Pass = 0;
            Shader.TotalPasses = 1;
            Shader.Initialize(GameInstance.RenderController);
            Init();
        }
        public GameReflectionPlane(GameInstance MojiWorldInstance, BinaryReader breader, EntityNameStruct ItemName) : base(MojiWorldInstance, breader, ItemName)
        {
            // Width is read before height and then the shader, the same order Write uses.
            ReflectionResolution = new SizeClass(breader.ReadInt32(), breader.ReadInt32());
            Shader = new ShaderInfo(MojiWorldInstance.RenderController, breader, true);
            Init();
        }
        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write(ReflectionResolution.Width);
            bwriter.Write(ReflectionResolution.Height);
            Shader.Write(bwriter);
        }
        /// <summary>
        /// The plane passes through this entity's translation, with a normal equal to local +Z
        /// turned by NonScaledTransform.
        /// </summary>
        public void GetReflectionPlane(PlaneClass Result)
        {
            NonScaledTransform.GetTranslation(tempV);
            tempReflectionPlane.SetValue(0, 0, 1);
            tempReflectionPlane.TransformNormal(NonScaledTransform);
            Result.SetFromPointNormal(tempV, tempReflectionPlane);
        }
        public int ReflectionTexture { get { return Shader.BaseTextureID; } }
        private void Init()
        {
            // The render target is named from UniqueName, and its ID becomes the shader's base
            // texture, which ReflectionTexture exposes.
            Shader.BaseTextureID = GameInstance.RenderController.LoadRenderTarget("Rflection_" + UniqueName, ReflectionResolution);
        }
        public override void Dispose()
        {
            base.Dispose();
            Shader.Dispose(GameInstance.RenderController);
        }
        public override bool IsVisibleByCamera()
        {
            GetReflectionPlane(tempP);
            // Returns false when the camera position is on the positive side of the plane (dot
            // product above zero); otherwise the base test decides.
            if (tempP.Dot(GameInstance.RenderController.Camera.Position) > 0)
            {
                return false;
            }
            return base.IsVisibleByCamera();
        }
        public override bool IsVisibleByCamera(CameraInfo Camera)
        {
            //called from other threads
            return false;
        }
        private CameraInfo ReflectedCamera_Ani = new CameraInfo();
        private CameraInfo ReflectedCamera_Render = new CameraInfo();
        private Vector3Class tempReflectionPlane = Vector3Class.Create();
        private Boolean LastWorldUpdate = true;
        private PlaneClass ReflectionPlane_Ani = new PlaneClass();
        private PlaneClass ReflectionPlane_Render = new PlaneClass();
        /// <summary>
        /// Ten lists, one per SceneBase.RenderLevels value used as an index. The Ani set is filled
        /// by gathering and the Render set is drawn, and the two sets trade places at each render
        /// switch.
        /// </summary>
        private ExtendableArray<AlphaMeshClass>[] RenderObjects_Ani = new ExtendableArray<AlphaMeshClass>[]{
            new ExtendableArray<AlphaMeshClass>(RenderObjects_InitialSize),
            new ExtendableArray<AlphaMeshClass>(RenderObjects_InitialSize),
            new ExtendableArray<AlphaMeshClass>(RenderObjects_InitialSize),
            new ExtendableArray<AlphaMeshClass>(RenderObjects_InitialSize),
            new ExtendableArray<AlphaMeshClass>(RenderObjects_InitialSize),
            new ExtendableArray<AlphaMeshClass>(RenderObjects_InitialSize),
            new ExtendableArray<AlphaMeshClass>(RenderObjects_InitialSize),
            new ExtendableArray<AlphaMeshClass>(RenderObjects_InitialSize),
            new ExtendableArray<AlphaMeshClass>(RenderObjects_InitialSize),
            new ExtendableArray<AlphaMeshClass>(RenderObjects_InitialSize)
        };
        private ExtendableArray<AlphaMeshClass>[] RenderObjects_Render = new ExtendableArray<AlphaMeshClass>[]{
            new ExtendableArray<AlphaMeshClass>(RenderObjects_InitialSize),
            new ExtendableArray<AlphaMeshClass>(RenderObjects_InitialSize),
            new ExtendableArray<AlphaMeshClass>(RenderObjects_InitialSize),
            new ExtendableArray<AlphaMeshClass>(RenderObjects_InitialSize),
            new ExtendableArray<AlphaMeshClass>(RenderObjects_InitialSize),
            new ExtendableArray<AlphaMeshClass>(RenderObjects_InitialSize),
            new ExtendableArray<AlphaMeshClass>(RenderObjects_InitialSize),
            new ExtendableArray<AlphaMeshClass>(RenderObjects_InitialSize),
            new ExtendableArray<AlphaMeshClass>(RenderObjects_InitialSize),
            new ExtendableArray<AlphaMeshClass>(RenderObjects_InitialSize)
        };
        private const int RenderObjects_InitialSize = 100;
        private const int RenderObjects_Count = 10;
        public override GameItemTypes ItemType { get { return GameItemTypes.ReflectionPlane; } }
        public override void Draw(DrawOrder Level)
        {
            //called from the render thread, visibility already determined
            if (!VisibleCheckResult)
            {
                return;
            }
            Shader.CullMode = CullMode.None;
            // The quad takes its X and Y scale from the first debug primitive, with Z fixed at 1,
            // before the plane's unscaled transform is applied.
            PhysicsBody.DebugPrimitives[0].GetScaling(GlobalTempValues.RenderThread.TempVector3_1);
            tempM.SetAs_Scaling(GlobalTempValues.RenderThread.TempVector3_1.X, GlobalTempValues.RenderThread.TempVector3_1.Y, 1);
            tempM.SetAs_Multiply(tempM, NonScaledTransform);
            GameInstance.RenderController.Render(Shader, tempM);
            if (Level != StandardDrawOrders.Initial)
            {
                Boolean NewUpdate = AlwaysUpdateShader || PhysicsBody.Mass > 0 || IsConnected || ShareEffects;
                // WorldUpdate is assigned only when the new value equals the previous call's
                // value, so a change lands one call late. For example, last true and new false
                // skips the assignment, and the next false call then sets WorldUpdate to false.
                if (LastWorldUpdate == NewUpdate)
                {
                    Shader.WorldUpdate = NewUpdate;
                }
                LastWorldUpdate = NewUpdate;
                Shader.TextureUpdate = AlwaysUpdateShader;
                Shader.MaterialUpdate = AlwaysUpdateShader;
                Shader.AlphaUpdate = AlwaysUpdateShader;
                Shader.InitialBoneUpdate = AlwaysUpdateShader;
                Shader.DepthTextureUpdate = AlwaysUpdateShader;
                Shader.AnimatedTextureUpdate = AlwaysUpdateShader;
            }
        }
        public override bool UseDrawOrder(DrawOrder DrawOrder)
        {
            if (!ReflectionsEnabled)
            {
                return false;
            }
            // Drawn only in the shader's alpha-sort order and in the Final order.
            return ((DrawOrder == Shader.AlphaSort) || (DrawOrder == StandardDrawOrders.Final));
        }
        public override bool IsAlphaBlended { get { return Shader.AlphaBlend; } }
        public override bool IsShadowed { get { return Shader.ShadowIntensity > 0; } }
        public override void SetAlpha(Single Alpha)
        {
            Shader.Alpha = Alpha;
        }
        public override void SwitchRenderState_Ani()
        {
            base.SwitchRenderState_Ani();
            // An active camera container supplies the camera; otherwise the render controller's
            // current camera is cloned.
            if ((GameInstance.Scene.CameraContainer != null) && GameInstance.Scene.CameraContainer.IsActive)
            {
                GameInstance.Scene.CameraContainer.GetCameraInfo(ReflectedCamera_Ani);
            }
            else
            {

                ReflectedCamera_Ani.CloneFrom(GameInstance.RenderController.Camera.GetCamera());
            }
            GetReflectionPlane(ReflectionPlane_Ani);
            ReflectedCamera_Ani.Reflect(ReflectionPlane_Ani, tempM);
            //bypass normal gathering objects, because we need to gather them from a different camera. do NOT add it to the normal gathering
            GameInstance.Scene.GatherVisibleObjects(RenderObjects_Ani, ReflectedCamera_Ani);
        }
        public override void SwitchRenderState_Render()
        {
            base.SwitchRenderState_Render();
            ReflectedCamera_Render.CloneFrom(ReflectedCamera_Ani);
            //swap out the current RenderObjects and Swap Objects
            var SwapObjects = RenderObjects_Render;
            RenderObjects_Render = RenderObjects_Ani;
            RenderObjects_Ani = SwapObjects;
            ReflectionPlane_Render.SetValue(ReflectionPlane_Ani);
        }
        private void SubDrawLevel(SceneBase.RenderLevels Level)
        {
            for (Int32 a = 0; a < RenderObjects_Render[(Int32)Level].Count; a++)
            {
                // Each gathered object is drawn with the All order, whatever level it was gathered
                // under.
                RenderObjects_Render[(Int32)Level][a].GameObject.Draw(StandardDrawOrders.All);
            }
        }
        public void CreateReflection()
        {
            // The target is cleared to fully transparent black.
            tempC.SetValue(0, 0, 0, 0);
            tempP.SetValue(ReflectionPlane_Render);
            // The plane is inverted and moved into the reflected camera's view-projection space
            // before it is enabled as a clip plane.
            tempP.Invert(); //set the plane normal to be facing out...
            tempP.Transform(ReflectedCamera_Render.ViewProjection);
            int ClipPlaneId = GameInstance.RenderController.EnableClipPlane(tempP, MatrixClass.CreateFromIdentity(), MatrixClass.CreateFromIdentity());
            GameInstance.RenderController.RenderTargetRender_Begin(ReflectionTexture, tempC, ReflectedCamera_Render, true);
            //draw all the object to the target
            SubDrawLevel(SceneBase.RenderLevels.Initial);
            SubDrawLevel(SceneBase.RenderLevels.Secondary);
            SubDrawLevel(SceneBase.RenderLevels.AlphaBlended);
            SubDrawLevel(SceneBase.RenderLevels.AlphaBlended_Sorted);
            GameInstance.RenderController.RenderTargetRender_End();
            GameInstance.RenderController.DisableClipPlane(ClipPlaneId);
        }
        public void SetReflectionResolution(SizeClass Size)
        {
            // The resolution is updated in place and the existing target is reloaded under the
            // same ID, so ReflectionTexture does not change.
            ReflectionResolution.SetValue(Size);
            GameInstance.RenderController.ReloadRenderTarget(Shader.BaseTextureID, ReflectionResolution);
        }
    }
}
