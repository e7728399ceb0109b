/*
 * Renders a square shadow map as seen from a light above a center point, using an orthographic
 * projection. Initialize creates the target and the ShadowRender shader. BeginRender then computes
 * the light matrices, writes them into the shared effect, binds the target and clears it. Render
 * is called once per object after that to draw its mesh with its ObjectID and world matrix.
 * GetShadowMap and SetShadowMap copy the light position and covered extents out and in, and Resize
 * keeps the map square.
 */
using System;
using Base3DWrappers;
using Microsoft.Xna.Framework.Graphics;
using MadMan3D.Rendering;
using MadMan3D.Definitions;
using MadMan3D.Definitions.MadMesh;
using MadMan3D.Definitions.MadShaders;
using MadMan3D.Rendering.DeviceManager.MadTextureManager;

namespace MadMan3D.Rendering
{
    public class ShadowTarget : RenderComponent
    {
        private const SurfaceFormat ShadowMapTargetFormat = SurfaceFormat.HalfVector2;

        /// <summary>
        /// The target is looked up on each access, so a RenderTarget2D replaced by a resize or
        /// device reset is picked up without any extra step.
        /// </summary>
        RenderTarget2D ShadowMapTarget { get {
            return ((MadRenderTarget)DeviceManager.TextureManager[this.ShadowMapTexture]).RenderTarget;
            } 
        }

        /// <summary>
        /// Index in the effect manager of the effect that receives the global light values; it is
        /// set once, in the constructor.
        /// </summary>
        private int SharedEffect;
        private ShaderInfo ShadowShader;
        /// <summary>
        /// Stays -1 until Initialize has created the target.
        /// </summary>
        public int ShadowMapTexture = -1;
        private MatrixClass LightProj = MatrixClass.Create();
        private MatrixClass LightView = MatrixClass.Create();

        private PlaneClass[] ShadowMapClipPlanes = new PlaneClass[] { 
            new PlaneClass(), new PlaneClass(), new PlaneClass(), new PlaneClass() 
        };

        /// <summary>
        /// By default the light sits 100 units above the origin.
        /// </summary>
        private Vector3Class ShadowLightPosition = Vector3Class.Create(0.0f, 100, 0.0f);
        /// <summary>
        /// X and Z are half-widths of the covered area around the center, and Y is how far below
        /// the center the depth range reaches; the defaults cover 40 by 40 units.
        /// </summary>
        private Vector3Class ShadowMapDimensions = Vector3Class.Create(20.0f, 30.0f, 20.0f);
        private SizeClass ShadowTargetSize = new SizeClass(-1, -1);

        public ShadowTarget(MadRendererBase MadRendererBase, string CodeString, int SharedEffect) : base(MadRendererBase, CodeString)
        {
            this.SharedEffect = SharedEffect; 
        }

        public override void Initialize(SizeClass Size)
        {
            // Example: a 1280 by 720 view gives a 720 by 720 shadow map.
            int minsize = Math.Min(Size.Width, Size.Height);
            this.ShadowTargetSize.SetValue(minsize, minsize); // ShadowMaps are square
            ShadowMapTexture = CreateRenderTargetTexture("_ShadowMapTexture_" + this.CodeString, ShadowTargetSize.Width, ShadowTargetSize.Height, 
                                                            1, SurfaceFormat.HalfVector2);
            
            ShadowShader = new ShaderInfo();
            ShadowShader.Effect = StandardShaders.ShadowRender;
            ShadowShader.MeshPrimitive = MadPrimitives.Shadow;
            ShadowShader.ZBuffer = ZBuffer.None;
            ShadowShader.Initialize(this.MadRendererBase);
            ShadowShader.AlphaBlend = false;
            ShadowShader.AlphaTest = -1;
            OnReset();
        }
        

        public override void Resize(SizeClass Size)
        {
            int minsize = Math.Min(Size.Width, Size.Height);
            ShadowTargetSize.SetValue(minsize, minsize); // ShadowMaps are square
            this.DeviceManager.TextureManager.Resize(this.ShadowMapTexture, this.DeviceManager.Device, ShadowTargetSize.Width, ShadowTargetSize.Height);
        }

        public override void OnReset()
        {
            ShadowShader.WorldUpdate = true;
        }

        /// <summary>
        /// PrepShadowRender must run first, because it sets the effect and the light values that
        /// this pass draws with. Slots 1 to 3 are unbound so that only the shadow map receives
        /// output.
        /// </summary>
        public void BeginRender(Vector3Class Center)
        {
            this.PrepShadowRender(Center);

            ShadowShader.WorldUpdate = false;
            
            
            DeviceManager.Device.SetRenderTarget(0, ShadowMapTarget);
            DeviceManager.Device.SetRenderTarget(1, null);
            DeviceManager.Device.SetRenderTarget(2, null);
            DeviceManager.Device.SetRenderTarget(3, null);
            
            DeviceManager.BeginScene();
            DeviceManager.ClearTargetAndZBuffer(MadRendererBase.BlackColor, 1);
        }

        /// <summary>
        /// Values are copied into the caller's vectors, so later changes on either side do not
        /// affect the other.
        /// </summary>
        public void GetShadowMap(Vector3Class Result_ShadowLightPosition, Vector3Class Result_ShadowMapDimensions)
        {
            Result_ShadowLightPosition.SetValue(this.ShadowLightPosition);
            Result_ShadowMapDimensions.SetValue(this.ShadowMapDimensions);
        }

        /// <summary>
        /// Values are copied in, and WorldUpdate is raised the same way OnReset raises it.
        /// </summary>
        public void SetShadowMap(Vector3Class ShadowLightPosition, Vector3Class ShadowMapDimensions)
        {
            this.ShadowLightPosition.SetValue(ShadowLightPosition);
            this.ShadowMapDimensions.SetValue(ShadowMapDimensions);
            ShadowShader.WorldUpdate = true;
        }

        private void PrepShadowRender(Vector3Class Center)
        {
            MadRendererBase.SetEffect(ShadowShader);
            MadRendererBase.SetZBuffer(ShadowShader);

            Vector3Class ProjectionDimensions = this.ShadowMapDimensions;
            Vector3Class LightPosition = this.ShadowLightPosition;
            // Global Light View Proj
            float MinX = Center.X - ProjectionDimensions.X;
            float MaxX = Center.X + ProjectionDimensions.X;
            float MinZ = Center.Z - ProjectionDimensions.Z;
            float MaxZ = Center.Z + ProjectionDimensions.Z;

            // calculate Shortest Distance (max distance)
            float ShortDist = Math.Abs(LightPosition.X - MinX) + Math.Abs(LightPosition.Z - MinZ);
            ShortDist = Math.Max(ShortDist, Math.Abs(LightPosition.X - MaxX) + Math.Abs(LightPosition.Z - MinZ));
            ShortDist = Math.Max(ShortDist, Math.Abs(LightPosition.X - MinX) + Math.Abs(LightPosition.Z - MaxZ));
            ShortDist = Math.Max(ShortDist, Math.Abs(LightPosition.X - MaxX) + Math.Abs(LightPosition.Z - MaxZ));
            
            float MaxDist = ShortDist + (LightPosition.Y - (Center.Y - ProjectionDimensions.Y));

            // The projection spans plus or minus the X and Z extents around the light's view axis,
            // with depth running from 0.1 to MaxDist.
            this.LightProj.SetAs_OrthographicOffCenter(-ProjectionDimensions.X, ProjectionDimensions.X, 
                                                        -ProjectionDimensions.Z, ProjectionDimensions.Z, 0.1f, MaxDist);

            // The up vector points along X because the default light looks straight down Y, where
            // a Y up vector would be parallel to the view direction.
            GlobalTempValues.RenderThread.TempVector3_1.SetValue(1.0f, 0, 0);
            this.LightView.SetAs_LookAt(LightPosition, Center, GlobalTempValues.RenderThread.TempVector3_1);
            
            // The product sits in a temp matrix shared on the render thread, so it is sent to the
            // effect right away, before any other code reuses that temp.
            MatrixClass.Multiply(LightView, LightProj, GlobalTempValues.RenderThread.TempMatrix_1);
            DeviceManager.EffectManager[SharedEffect].SetValue("GlobalLightViewProj3D", GlobalTempValues.RenderThread.TempMatrix_1.BaseMatrix);
            DeviceManager.EffectManager[SharedEffect].SetValue("GlobalLightMaxDistance", MaxDist);
            DeviceManager.EffectManager[SharedEffect].SetValue("GlobalLightPosition", LightPosition);

            // Shadow Map Clip Planes 
            // Planes Face into Center
            
            GlobalTempValues.RenderThread.TempVector3_1.SetValue(MinX,0,0);
            // Plane 0 passes through x = MinX with normal +X, and plane 1 through MaxX with normal
            // -X; planes 2 and 3 do the same along Z. Each plane is set before the shared temp
            // vectors are overwritten for the next one.
            GlobalTempValues.RenderThread.TempVector3_2.SetValue(1,0,0);
            ShadowMapClipPlanes[0].SetFromPointNormal(GlobalTempValues.RenderThread.TempVector3_1, GlobalTempValues.RenderThread.TempVector3_2);
            GlobalTempValues.RenderThread.TempVector3_1.SetValue(MaxX,0,0);
            GlobalTempValues.RenderThread.TempVector3_2.SetValue(-1,0,0);    
            ShadowMapClipPlanes[1].SetFromPointNormal(GlobalTempValues.RenderThread.TempVector3_1, GlobalTempValues.RenderThread.TempVector3_2);
            
            GlobalTempValues.RenderThread.TempVector3_1.SetValue(0,0,MinZ);
            GlobalTempValues.RenderThread.TempVector3_2.SetValue(0,0,1);          
            ShadowMapClipPlanes[2].SetFromPointNormal(GlobalTempValues.RenderThread.TempVector3_1, GlobalTempValues.RenderThread.TempVector3_2);
            GlobalTempValues.RenderThread.TempVector3_1.SetValue(0,0,MaxZ);
            GlobalTempValues.RenderThread.TempVector3_2.SetValue(0,0,-1);            
            ShadowMapClipPlanes[3].SetFromPointNormal(GlobalTempValues.RenderThread.TempVector3_1, GlobalTempValues.RenderThread.TempVector3_2);
        }
        
        
        
        

        /// <summary>
        /// Call this between BeginRender and the end of the scene. Both effects are committed
        /// before Draw so that the pending light, bone, ObjectID and World values are in place when
        /// the mesh is drawn.
        /// </summary>
        public void Render(ShaderInfo Info, MatrixClass World)
        {
            MadRendererBase.GetObjectID(Info, true);
            MadRendererBase.PrepAlpha(ShadowShader);
            MadRendererBase.SetCullMode(Info);

            DeviceManager.WireFrameRendering = Info.RenderWireFrame;

            // Bone matrices go to the shadow effect here, not to the object's own effect.
            MadRendererBase.SetBones(Info, ShadowShader.EffectID);
            DeviceManager.EffectManager[ShadowShader.EffectID].SetValue("ObjectID", (float)Info.ObjectID);
            DeviceManager.EffectManager[ShadowShader.EffectID].SetValue("World", World.BaseMatrix);

            DeviceManager.EffectManager[this.SharedEffect].CommitChanges();
            DeviceManager.EffectManager[ShadowShader.EffectID].CommitChanges();

            DeviceManager.MeshManager[Info.MeshID].Draw();
        }
    }
}
