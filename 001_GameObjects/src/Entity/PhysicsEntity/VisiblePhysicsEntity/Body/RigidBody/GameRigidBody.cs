/*
 * Draws a rigid physics body through its own ShaderInfo, with optional billboarding, constant spin
 * and extra scaling. Work is split between an animation side and a render side. Animate builds the
 * world matrix and records which lights touch the body. SwitchRenderState_Ani and
 * SwitchRenderState_Render then pass the world-changed flag and the light results on to the
 * shader, and Draw renders the shader with RenderWorld_Render. Temporary overrides such as a video
 * texture or a material colour save the previous values so they can be restored. Saved data
 * follows the base data: shader, spin flag with optional speed and axis, then one sound-surface
 * byte.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MadMan3DPhysics;
using MadMan3DPhysics.Primitives;
using MadMan3D.Definitions.MadShaders;
using Base3DWrappers;
using Utilities;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Light;
using MadMan3D.Definitions;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody
{
    public class GameRigidBody : GameBody
    {
        #region Init
        protected GameRigidBody(GameInstance MojiWorldInstance)
            : base(MojiWorldInstance)
        {
        }

        /// <summary>
        /// The copy gets its own ShaderInfo built from the source's. ConstantRotationMatrix is not
        /// copied, so the copy's spin starts again from identity.
        /// </summary>
        protected GameRigidBody(GameRigidBody BaseBody)
            : base(BaseBody)
        {
            Shader = new ShaderInfo(BaseBody.Shader, true, GameInstance.RenderController);
            UseConstantRotation = BaseBody.UseConstantRotation;
            ConstantRotationSpeed = BaseBody.ConstantRotationSpeed;
            ConstantRotationAxis = BaseBody.ConstantRotationAxis;
            SoundSurface = BaseBody.SoundSurface;
        }

        /// <summary>
        /// Reads fields in exactly the order Write writes them. When ShareEffects is set, the item
        /// name is passed to ShaderInfo as its constant name; otherwise null is passed. Speed and
        /// axis are present only when the spin flag was written as true.
        /// </summary>
        public GameRigidBody(GameInstance MojiWorldInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(MojiWorldInstance, breader, ItemName)
        {
            string ConstantName = null;
            if(ShareEffects)
            {
                ConstantName = ItemName.GetString();
            }
            Shader = new ShaderInfo(MojiWorldInstance.RenderController, breader, true, ConstantName);

            UseConstantRotation = breader.ReadBoolean();
            if (UseConstantRotation)
            {
                ConstantRotationSpeed = breader.ReadSingle();
                ConstantRotationAxis = SerialUtilities.ReadVector3(breader);
            }
            SoundSurface = (SoundSurfaces)breader.ReadByte();            
        }

        /// <summary>
        /// The field order here must mirror the reading constructor, including leaving out speed
        /// and axis when there is no spin.
        /// </summary>
        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);

            Shader.Write(bwriter);

            bwriter.Write(UseConstantRotation);
            if(UseConstantRotation)
            {
                bwriter.Write(ConstantRotationSpeed);
                SerialUtilities.Write(bwriter, ConstantRotationAxis);
            }
            bwriter.Write((byte)SoundSurface);                       
        }
        #endregion

        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.RigidBody; }
        }


        Vector3Class RenderTempV = Vector3Class.Create();

        /// <summary>
        /// World-change handoff: SetRenderWorldAni sets WorldUpdate_Ani. SwitchRenderState_Ani
        /// moves it into WorldUpdate_Render. SwitchRenderState_Render then raises
        /// Shader.WorldUpdate once and clears its own flag.
        /// </summary>
        bool WorldUpdate_Ani = true;
        bool WorldUpdate_Render = true;
        /// <summary>
        /// Holds the world-update decision from the previous SubDrawMesh call.
        /// </summary>
        bool LastWorldUpdate = true;

        protected MatrixClass RenderTempM = MatrixClass.Create();

        protected ShaderInfo Shader;

        protected bool UseConstantRotation = false;
        protected float ConstantRotationSpeed;
        protected Vector3Class ConstantRotationAxis;
        /// <summary>
        /// Created at identity the first time spin is used, then built up over time by Animate.
        /// </summary>
        protected MatrixClass ConstantRotationMatrix;

        public SoundSurfaces SoundSurface;

        public bool AnimatedTexture_DisableOnFinish = false;

        /// <summary>
        /// Animation-side light results, copied into the shader by LightCheck_Render.
        /// MaxLightIntersection_Local is one past the highest index of a touching light, capped at
        /// 4.
        /// </summary>
        public int LightIntersectionCount_Local = 0, MaxLightIntersection_Local = 0;
        public bool[] LightIntersections_Local = new bool[4];
        public int[] LightIntersectionIndices_Local = new int[4];

        #region Render
        /// <summary>
        /// Builds the render world matrix from MeshTransform, then the billboard matrix (or
        /// identity), then the spin matrix when spinning, then extra scaling if set, and finally
        /// NonScaledTransform, in that order of the SetAs_Multiply calls. The result goes through
        /// SetRenderWorldAni, which raises the world-change flag only when the matrix changed.
        /// </summary>
        private void SetRenderWorld()
        {
            if (Billboarded == true)
            {
                (PhysicsBody as MadMan3DPhysics.RigidBody).GetPosition(tempV);

                Utilities3D.Render_BillboardLevel(GameInstance.RenderController.Camera, tempV, tempM);
            }
            else
            {
                tempM.SetAs_Identity();
            }

            if (UseConstantRotation == true)
            {
                if (ConstantRotationMatrix == null)
                {
                    ConstantRotationMatrix = MatrixClass.CreateFromIdentity();
                }
                tempM.SetAs_Multiply(MeshTransform, tempM, ConstantRotationMatrix);
            }
            else
            {
                tempM.SetAs_Multiply(MeshTransform, tempM);
            }
            if (ExtraScaling != null)
            {
                GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_Scaling(ExtraScaling);
                tempM.SetAs_Multiply(tempM, GlobalTempValues.AnimateThread.TempMatrix_1);
            }

            tempM.SetAs_Multiply(tempM, NonScaledTransform);

            SetRenderWorldAni(tempM);
        }

        public override void Draw(DrawOrder Level)
        {
            Draw(false, false, Level);
        }

        /// <summary>
        /// Draws only at the shader's own AlphaSort level or at DrawAll, and not while
        /// HideUntilRenderSwitch is set. Only shaders with a single pass are drawn; more passes
        /// throw an exception.
        /// </summary>
        public void Draw(bool DrawWireFrame, bool SkyBox, DrawOrder Level)
        {
            if (Level != Shader.AlphaSort && Level != DrawOrder.DrawAll)
            {
                return;
            }

            if (this.HideUntilRenderSwitch)
            {
                return;
            }

            Shader.RenderWireFrame = DrawWireFrame;
            if (Shader.TotalPasses <= 1)
            {
                SubDrawMesh(SkyBox, Level);
            }
            else
            {
                throw new Exception("Rigid Body Draw Error so8d9");
            }
        }

        private void FurRender()
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Properties
        /// <summary>
        /// For billboarded bodies the incoming matrix, which is the caller's object, is reduced in
        /// place to its translation. The billboard matrix in SetRenderWorld then supplies the
        /// facing.
        /// </summary>
        public override void SetNonScaledTransform(MatrixClass Value)
        {
            if (this.Billboarded == true)
            {
                Value.GetTranslation(tempV);
                Value.SetAs_Translation(tempV);
            }

            base.SetNonScaledTransform(Value);
        }

        protected override bool SetRenderWorldAni(MatrixClass Value)
        {
            bool Result = base.SetRenderWorldAni(Value);

            if (Result)
            {
                WorldUpdate_Ani = true;
            }
            return Result;
        }

        /// <summary>
        /// Render side of the handoff: a world change made during animation reaches the shader
        /// here, and so do the light results.
        /// </summary>
        public override void SwitchRenderState_Render()
        {
            base.SwitchRenderState_Render();
            if (WorldUpdate_Render)
            {
                Shader.WorldUpdate = true;
                WorldUpdate_Render = false;
            }
            LightCheck_Render();
        }

        /// <summary>
        /// Animation side: a pending world change is passed to the render flag. Lights are then
        /// tested against the body's current bounding box.
        /// </summary>
        public override void SwitchRenderState_Ani()
        {
            base.SwitchRenderState_Ani();
            if (WorldUpdate_Ani)
            {
                WorldUpdate_Ani = false;
                WorldUpdate_Render = true;
            }

            LightCheck_Ani();
        } 
        #endregion

        /// <summary>
        /// Render is called first, and the update flags are set after it. A world update is forced
        /// for bodies with mass above zero, sky boxes, connected bodies, bodies that share effects
        /// and spinning bodies. Shader.WorldUpdate is written only when the decision matches the
        /// previous call. For example, if the previous decision was true and the current one is
        /// false, the flag is left as it is this time and set to false on the next call. Flag
        /// updates are skipped for the LightMapLayer pass.
        /// </summary>
        private void SubDrawMesh(bool SkyBox, DrawOrder Level)
        {
            this.GameInstance.RenderController.Render(Shader, RenderWorld_Render);

            if (Level != DrawOrder.LightMapLayer)
            {
                bool ShaderUpdate = this.AlwaysUpdateShader;
                bool WorldUpdate = ShaderUpdate;

                if ((PhysicsBody as MadMan3DPhysics.RigidBody).Mass > 0 || SkyBox == true || this.IsConnected == true || this.ShareEffects == true || this.UseConstantRotation == true)
                {
                    WorldUpdate = true;
                }

                if (LastWorldUpdate == WorldUpdate)
                {
                    Shader.WorldUpdate = WorldUpdate;
                }
                LastWorldUpdate = WorldUpdate;

                Shader.TextureUpdate = ShaderUpdate || IsVideoTexture == true;
                Shader.MaterialUpdate = ShaderUpdate;
                Shader.AlphaUpdate = ShaderUpdate;
                Shader.InitialBoneUpdate = ShaderUpdate;
                Shader.DepthTextureUpdate = ShaderUpdate;
                Shader.AnimatedTextureUpdate = ShaderUpdate;
            }

            // A one-shot animated texture disables the whole entity once its time passes the
            // duration.
            if (this.AnimatedTexture_DisableOnFinish == true && Shader.CurentTime > Shader.Duration)
            {
                this.Enabled = false;
            }
        }

        /// <summary>
        /// A disabled body does no animation at all, not even the base animation. The spin angle
        /// each frame is speed times elapsed seconds; for example, speed 2 over 0.5 seconds adds an
        /// angle of 1. That step is multiplied onto the matrix built up so far.
        /// </summary>
        public override void Animate(float SecondsElapsed)
        {
            if (!Enabled)
            {
                return;
            }

            base.Animate(SecondsElapsed);

            if (UseConstantRotation == true)
            {
                if (ConstantRotationMatrix == null)
                {
                    ConstantRotationMatrix = MatrixClass.CreateFromIdentity();
                }

                tempM.SetAs_RotationAxis(ConstantRotationAxis, ConstantRotationSpeed * SecondsElapsed);
                ConstantRotationMatrix.SetAs_Multiply(ConstantRotationMatrix, tempM);
            }

            SetRenderWorld();
        }

        public override void Dispose()
        {
            base.Dispose();
            
            Shader.Dispose(this.GameInstance.RenderController);
        }

        public override bool IsAlphaBlended
        {
            get
            {
                return Shader.AlphaBlend;
            }
        }

        public override bool UseDrawOrder(DrawOrder DrawOrder)
        {
            return Shader.AlphaSort == DrawOrder;
        }

        public override bool IsShadowed
        {
            get
            {
                return Shader.ShadowIntensity > 0;
            }
        }

        public override void SetAlpha(float Alpha)
        {
            Shader.Alpha = Alpha;

            Shader.AlphaTest = 0.0f;
            Shader.AlphaBlend = true;
        }

        public string DebugMeshName()
        {
            return Shader.MeshName;
        }

        /// <summary>
        /// Only the first debug primitive is checked; null is returned when it is not a triangle
        /// mesh.
        /// </summary>
        public string DebugPhysMeshName()
        {
            if (PhysicsBody.DebugPrimitives[0].Type == PrimitiveTypes.TriMesh)
            {
                return (PhysicsBody.DebugPrimitives[0] as Trimesh_Geometry).MeshName;
            }
            return null;
        }
        
        public MatrixClass DebugMeshOffset()
        {
            return MeshTransform;
        }

        /// <summary>
        /// Rebuilds the render world right away, so the drawn pose matches the transform just
        /// stored.
        /// </summary>
        public override void StoreTransformForReset()
        {
            base.StoreTransformForReset();
            SetRenderWorld();
        }

        /// <summary>
        /// Rebuilds the world matrix from only MeshTransform and NonScaledTransform. Billboarding,
        /// spin and extra scaling come back the next time Animate runs while the body is enabled.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            tempM.SetAs_Multiply(MeshTransform, NonScaledTransform);
            SetRenderWorldAni(tempM);
        }

        /// <summary>
        /// Tests each light in Scene.ActiveLights_Next against the body's bounding box. For
        /// example, with three lights where lights 0 and 2 touch the box, the count is 2, the
        /// indices are [0, 2] and the maximum is 3.
        /// </summary>
        protected void LightCheck_Ani()
        {
            List<GameLight> ActiveLights = GameInstance.Scene.ActiveLights_Next;

            LightIntersectionCount_Local = 0;
            MaxLightIntersection_Local = 0;

            for (int index = 0; index < ActiveLights.Count; index++)
            {
                LightIntersections_Local[index] = ActiveLights[index].IntersectionTest((PhysicsBody as MadMan3DPhysics.RigidBody).AABB_min, (PhysicsBody as MadMan3DPhysics.RigidBody).AABB_max);

                if (LightIntersections_Local[index] == true)
                {
                    LightIntersectionIndices_Local[LightIntersectionCount_Local] = index;
                    MaxLightIntersection_Local = index + 1;
                    LightIntersectionCount_Local++;
                }
            }

            if (MaxLightIntersection_Local >= 4)
            {
                MaxLightIntersection_Local = 4;
            }
        }

        /// <summary>
        /// The shader's light arrays must be at least as long as the local arrays (4 entries), or
        /// CopyTo throws ArgumentException.
        /// </summary>
        protected void LightCheck_Render()
        {
            LightIntersections_Local.CopyTo(Shader.LightIntersections, 0);
            LightIntersectionIndices_Local.CopyTo(Shader.LightIntersectionIndices, 0);

            Shader.LightIntersectionCount = LightIntersectionCount_Local;
            Shader.MaxLightIntersection = MaxLightIntersection_Local;
        }

        bool IsVideoTexture = false;

        int PreVideoTexID;

        /// <summary>
        /// Saves the current base texture ID so it can be restored. A second call before
        /// ClearVideoTexture saves the video ID as the one to restore. While IsVideoTexture is set,
        /// SubDrawMesh keeps TextureUpdate on.
        /// </summary>
        public void SetVideoTexture(int VideoTexID)
        {
            IsVideoTexture = true;

            PreVideoTexID = Shader.BaseTextureID;
            Shader.BaseTextureID = VideoTexID;
            Shader.TextureUpdate = true;
        }

        /// <summary>
        /// Does nothing unless a video texture was set.
        /// </summary>
        public void ClearVideoTexture()
        {
            if (IsVideoTexture == false)
            {
                return;
            }

            Shader.BaseTextureID = PreVideoTexID;
            IsVideoTexture = false;
        }

        public ZBuffer ZBuffer
        {
            set
            {
                Shader.ZBuffer = value;
            }
        }

        public DrawOrder AlphaSort
        {
            get 
            { 
                return Shader.AlphaSort;
            }
        }

        public void AnimatedTexture_Reset()
        {
            Shader.CurentTime = 0;
        }

        ColorClass MaterialHackStorage = new ColorClass();
        float MaterialHackEmStorage;

        /// <summary>
        /// Saves the diffuse colour and emissive value, then overrides them. EndMaterialHack
        /// restores them. Pass a negative channel value to keep that channel as it is.
        /// </summary>
        public void MaterialHack(int Red, int Green, int Blue, float Emissive)
        {
            MaterialHackStorage.SetValue(Shader.MaterialStruct.Diffuse);

            SubMaterialHack(Shader.MaterialStruct.Diffuse, Red, Green, Blue);
            MaterialHackEmStorage = Shader.MaterialStruct.Emissive;
            Shader.MaterialStruct.Emissive = Emissive;
            Shader.MaterialUpdate = true;
        }

        public void EndMaterialHack()
        {
            Shader.MaterialStruct.Diffuse.SetValue(MaterialHackStorage);
            Shader.MaterialStruct.Emissive = MaterialHackEmStorage;
            Shader.MaterialUpdate = true;
        }

        /// <summary>
        /// A negative argument keeps the colour's current channel. For example, a colour of (10,
        /// 20, 30) with arguments (-1, 200, -1) becomes (10, 200, 30). Values above 255 wrap in the
        /// byte cast under the default unchecked context, so 300 becomes 44.
        /// </summary>
        public void SubMaterialHack(ColorClass Color, int Red, int Green, int Blue)
        {
            int NewRed = Color.R, NewBlue = Color.B, NewGreen = Color.G;

            if (Red >= 0)
            {
                NewRed = Red;
            }

            if (Green >= 0)
            {
                NewGreen = Green;
            }

            if (Blue >= 0)
            {
                NewBlue = Blue;
            }

            Color.SetValue((byte)NewRed, (byte)NewGreen, (byte)NewBlue);
        }

        Vector3Class ExtraScaling = null;

        /// <summary>
        /// The vector is created on the first call and copied into after that. SetRenderWorld
        /// applies it after the spin and before NonScaledTransform.
        /// </summary>
        public void SetExtraScaling(Vector3Class tempV)
        {
            if (ExtraScaling == null)
            {
                ExtraScaling = Vector3Class.Create();
            }
            ExtraScaling.SetValue(tempV);
        }

        /// <summary>
        /// Frees the current effect before loading ScreenWarp, and moves the body to the
        /// BackgroundGeometry draw level with alpha blending off. Alpha holds the blend amount, and
        /// AlphaTest is set to -1, where SetAlpha uses 0.
        /// </summary>
        public override void SetAsImageWarp(float Warp, float Blend, float Brightness)
        {
            this.GameInstance.RenderController.FreeEffect(Shader.EffectID);
            Shader.Effect = StandardShaders.ScreenWarp;
            Shader.EffectID = this.GameInstance.RenderController.LoadEffect(Shader.Effect);

            Shader.AlphaBlend = false;
            Shader.AlphaSort = DrawOrder.BackgroundGeometry;
            Shader.TextureUpdate = true;
            Shader.Alpha = Blend;
            Shader.Warp = Warp;
            Shader.WarpBrightness = Brightness;


            Shader.AlphaTest = -1;
        }

        public ShaderInfo DebugShader
        {
            get { return Shader; }
        }
    }
}
