/*
 * Drives a skinned, animated body whose bone frames, animation set, bone names and per-mesh
 * shaders are read from a binary stream and written back in the same order. Each tick, Animate
 * steps the animation controller, then pushes transforms derived from the bones out to the
 * connection spheres, damage spheres and collision primitives indexed by each frame, and stores a
 * new render world. Render state passes from the animation side to the render side in two steps:
 * SwitchRenderState_Ani hands over the world-changed flag and recomputes light hits, then
 * SwitchRenderState_Render marks every shader for a world update and copies the light hits into
 * each shader. Draw can first render an AvatarOverride, then draws the meshes for one draw order
 * and resets that order's shader update flags. Most of the remaining methods forward to the
 * animation controller or to the bot renderer.
 */
using System;
using System.Collections.Generic;
using Base3DWrappers;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Rendering;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Serial;
using MadMan3D.Definitions.MadShaders;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Serial.Loading;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
using System.IO;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure;
using MadMan3DPhysics.Primitives;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Light;
using Utilities;
using MadMan3DPhysics;


namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody
{


    public class GameAnimatedBody : GameBody
    {
        #region Declarations

        /// <summary>
        /// ModelHeight aliases AdjustAvatar and ConnectsHeight aliases AdjustInstrument, so each
        /// pair compares equal. In AdjustAvatar mode, Draw raises the avatar by its Y offset. In
        /// AdjustInstrument mode, Animate lowers this body's render world by that offset instead.
        /// </summary>
        public enum AvatarHeightModes { AdjustAvatar, AdjustInstrument, ModelHeight = AdjustAvatar, ConnectsHeight = AdjustInstrument }
        public AvatarHeightModes AvatarHeightMode = AvatarHeightModes.AdjustInstrument;

        /// <summary>
        /// Static, so every instance overwrites this matrix on each avatar draw; it only holds
        /// meaningful data right after Draw builds it.
        /// </summary>
        private static MatrixClass AvatarRenderM = MatrixClass.Create();
        private static Vector3Class RenderTempV = Vector3Class.Create();

        public static bool UseCompressedBones = false;

        /// <summary>
        /// When set, Draw renders this avatar and hides AvatarHideMeshes, and Animate drives it
        /// with the default animation and this body's bone frames.
        /// </summary>
        public AvatarInterface AvatarOverride;
        /// <summary>
        /// Index into Shaders; that shader's AlphaSort picks the single draw level at which the
        /// avatar is rendered.
        /// </summary>
        public int AvatarRenderMesh;
        public bool DebugDontDrawAvatar;
        /// <summary>
        /// Passed to BotRender.Draw only on the pass where the avatar was actually rendered; on
        /// every other pass null is passed.
        /// </summary>
        public List<int> AvatarHideMeshes = new List<int>(5);

        /// <summary>
        /// WorldUpdate_Ani is set when SetRenderWorldAni reports a change. SwitchRenderState_Ani
        /// moves it into WorldUpdate_Render, which SwitchRenderState_Render consumes by flagging
        /// every shader.
        /// </summary>
        bool WorldUpdate_Ani = true;
        bool WorldUpdate_Render = true;

        /// <summary>
        /// Per-instance scratch for the matrix decompositions in Animate; their values do not
        /// survive between calls.
        /// </summary>
        Vector3Class tempTrans = Vector3Class.Create();
        Vector3Class tempRot = Vector3Class.Create();
        Vector3Class tempScale = Vector3Class.Create();
        QuaternionClass tempQ = new QuaternionClass();

        /// <summary>
        /// One entry per mesh shader, holding the world-update decision from the previous Draw. The
        /// copy constructor shares this array with its source.
        /// </summary>
        protected bool[] LastWorldUpdate;
        /// <summary>
        /// Set by every Animate call, even when disabled, and cleared by the next Draw.
        /// </summary>
        private bool aniTest;

        /// <summary>
        /// When true, Animate skips the controller step but still updates attachments and the
        /// render world from the current bone frames.
        /// </summary>
        public bool Paused;

        protected AnimationCollection AnimationCollection;
        protected NeoBotRender BotRender;
        protected UltimateController AniController;

        protected string[] boneNames;

        /// <summary>
        /// Single-slot lists reused by the overloads that take one event; each constructor adds the
        /// slot, and every such call overwrites index 0 and hands the same list objects to the
        /// controller.
        /// </summary>
        private List<AnimationTimeDelegateF> SingleTimeEventWrap = new List<AnimationTimeDelegateF>();
        private List<float> SingleEventTimeWrap = new List<float>();

        public override GameItemTypes ItemType { get { return GameItemTypes.AnimatedBody; } }


        /// <summary>
        /// Returns the same array as RenderFrames.
        /// </summary>
        public BotFrame[] DebugRenderFrames 
        { 
            get 
            {
                return BotRender.BoneFrames;
            } 
        }

        protected BotFrame[] RenderFrames 
        { 
            get 
            {
                return BotRender.BoneFrames;
            } 
        }

        public ShaderInfo[] Shaders
        {
            get
            {
                return BotRender.Shaders;
            }
        }

        /// <summary>
        /// Copies the render world and every shader's bone matrices into caller-owned storage.
        /// ResultShaders needs at least Shaders.Length non-null entries. A null Bones array is
        /// allocated once at this body's size, and later calls assume that length still matches.
        /// </summary>
        public void GetRenderState(MatrixClass ResultWorld, ShaderInfo[] ResultShaders)
        {
            ResultWorld.SetValue(RenderWorld_Render);
            for (int i = 0; i < Shaders.Length; ++i)
            {
                if (ResultShaders[i].Bones == null)
                {
                    ResultShaders[i].Bones = new MatrixClass[Shaders[i].Bones.Length];
                    for (int j = 0; j < Shaders[i].Bones.Length; ++j)
                        ResultShaders[i].Bones[j] = MatrixClass.CreateFromIdentity();
                }
                for (int j = 0; j < Shaders[i].Bones.Length; ++j)
                    ResultShaders[i].Bones[j].SetValue(Shaders[i].Bones[j]);
            }
        }

        #endregion

        #region Standard Methods

        public override void Draw(DrawOrder Level)
        {
            // Skipped entirely while HideUntilRenderSwitch is set; otherwise draws solid, with no
            // selected mesh (-1).
            if (HideUntilRenderSwitch)
                return;
            if (aniTest)
                aniTest = false; 
            Draw(false, -1, Level);                        
        }

        protected override bool InsertAtFront { get { return false; } }


        // Level controls whether its AFTER ALPHA or BEFORE ALPHA
        public void Draw(bool DrawWireFrame, int SelectedMesh, DrawOrder Level)
        {
            // The avatar is drawn at most once per frame: only on the pass whose Level equals the
            // AlphaSort of the AvatarRenderMesh shader, and never for Undefined.
            AvatarInterface overrideAvatar = AvatarOverride;
            List<int> AvatarHide = null;
            if (!DebugDontDrawAvatar && overrideAvatar != null && Level != DrawOrder.Undefined && Level == Shaders[AvatarRenderMesh].AlphaSort)
            {
                // Same argument order as in Animate: scale, rotation, translation. The scale is
                // then dropped, so the avatar is built from rotation and translation only.
                MatrixUtilities.DecomposeSRTMatrix(GlobalTempValues.RenderThread, MeshTransform,
                    GlobalTempValues.RenderThread.TempVector3_1, GlobalTempValues.RenderThread.TempVector3_2, GlobalTempValues.RenderThread.TempVector3_3);
                if (AvatarHeightMode == AvatarHeightModes.AdjustAvatar)
                    GlobalTempValues.RenderThread.TempVector3_3.Y += overrideAvatar.GetYOffset();

                AvatarRenderM.SetAs_Translation(GlobalTempValues.RenderThread.TempVector3_3);
                GlobalTempValues.RenderThread.TempMatrix_1.SetAs_RotationYawPitchRoll(GlobalTempValues.RenderThread.TempVector3_2);
                // Rotation, then translation, then NonScaledTransform, multiplied in the order
                // passed.
                AvatarRenderM.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1, AvatarRenderM, NonScaledTransform);

                // The avatar reuses the first shader's light hits rather than having its own.
                overrideAvatar.Render(AvatarRenderM, Shaders[0].LightIntersections);
                AvatarHide = AvatarHideMeshes;
            }
            // AvatarHide is non-null only when the avatar was drawn above, letting the renderer
            // skip the meshes it covers.
            BotRender.Draw(GameInstance.RenderController, RenderWorld_Render, SelectedMesh, DrawWireFrame, 0, Level, AvatarHide);

            // After drawing, each shader belonging to this level has its update flags recomputed
            // for the next frame.
            for (int i = 0; i < Shaders.Length; ++i)
            {
                ShaderInfo Shader = Shaders[i];
                if (Shader.AlphaSort == Level)
                {
                    bool Nominal = AlwaysUpdateShader;
                    // Bodies with mass, connected bodies and shared effects always want world
                    // updates; anything else falls back to AlwaysUpdateShader.
                    bool NewWorldUpdate = (((MadMan3DPhysics.RigidBody)PhysicsBody).Mass > 0 || IsConnected || ShareEffects) ? true : Nominal;
                    // WorldUpdate is only overwritten when the decision matches last frame's, so a
                    // change takes effect one Draw late. Example: last true, new false leaves
                    // WorldUpdate as it was, so a true set by SwitchRenderState_Render survives.
                    // The next Draw then writes false.
                    if (LastWorldUpdate[i] == NewWorldUpdate)
                        Shader.WorldUpdate = NewWorldUpdate;
                    LastWorldUpdate[i] = NewWorldUpdate;
                    // With AlwaysUpdateShader false, these uploads are switched off after the
                    // first draw until something sets them again.
                    Shader.TextureUpdate = Nominal;
                    Shader.MaterialUpdate = Nominal;
                    Shader.AlphaUpdate = Nominal;
                    Shader.InitialBoneUpdate = Nominal;
                    Shader.DepthTextureUpdate = Nominal;
                    Shader.AnimatedTextureUpdate = Nominal;
                }
            }
        }
        #endregion

        #region Render State Updating

        public override void SetNonScaledTransform(MatrixClass Value)
        {
            base.SetNonScaledTransform(Value);
        }
        /// <summary>
        /// Only a reported change in the render world raises the flag that later forces a world
        /// upload on all shaders.
        /// </summary>
        protected override bool SetRenderWorldAni(MatrixClass Value)
        {
            bool ret = base.SetRenderWorldAni(Value);
            if (ret)
                WorldUpdate_Ani = true;
            return ret;
        }

        /// <summary>
        /// Consumes the flag that SwitchRenderState_Ani handed over, then copies the light hits
        /// that LightCheck_Ani computed into each shader.
        /// </summary>
        public override void SwitchRenderState_Render()
        {
            base.SwitchRenderState_Render();
            if (WorldUpdate_Render)
            {
                for (int i = 0; i < Shaders.Length; ++i)
                {
                    Shaders[i].WorldUpdate = true;
                }
                WorldUpdate_Render = false;
            }
            LightCheck_Render();
        }

        /// <summary>
        /// Hands a pending world change to the render side and clears it here, then recomputes
        /// light hits for the render side to copy.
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

        #region Debug- This should be encapsulated in the bot render, but its not ready to be seen.

        /// <summary>
        /// Bone marker length is one thirtieth of the largest physics AABB extent. Example: extents
        /// 3, 6 and 1.5 give Max 6, so the length is 0.2.
        /// </summary>
        public void DrawBones(int SelectedBone)
        {
            if (AvatarOverride != null)
                AvatarOverride.SetDebugBone(SelectedBone);
            
            tempM.SetAs_Multiply(MeshTransform, NonScaledTransform);
            tempV.SetAs_Subtract(((MadMan3DPhysics.RigidBody)PhysicsBody).AABB_max, ((MadMan3DPhysics.RigidBody)PhysicsBody).AABB_min);
            float Max = Math.Max(tempV.X, Math.Max(tempV.Y, tempV.Z));

            float length = Max / 30;
            BotRender.DebugDrawBones(GameInstance.RenderController, tempM, SelectedBone, length);
        }

        #endregion

        /// <summary>
        /// The highest pass count over all shaders, and never less than 1, even with no shaders.
        /// </summary>
        private int TotalPasses
        {
            get 
            {
                int max = 1;
                foreach (ShaderInfo shader in Shaders)
                    max = Math.Max(max, shader.TotalPasses);
                return max;
            }
        }

        #region Animation code

        public override void Animate(float SecondsElapsed)
        {
            aniTest = true;
            // A disabled body returns before the base class animates.
            if (!Enabled) 
                return;
            base.Animate(SecondsElapsed);
            if (!Paused)
            {
                // The controller step can leave the body disposed, so the loop below must not
                // touch frames in that case.
                AniController.Animate(SecondsElapsed);
                if (Disposed)
                    return;
            }
            bool physicsAABBUpdate = false;

            // This does all the rotation work
            for (int i = 0; i < RenderFrames.Length; ++i)
            {
                // Bone world transform is the frame matrix times MeshTransform times
                // NonScaledTransform. Re-deriving the rotation from the decomposed angles strips
                // scale, and the sphere gets position and rotation separately.
                if (RenderFrames[i].connectionIndex >= 0)
                {
                    tempM.SetAs_Multiply(RenderFrames[i].CombinedTransformationMatrix, MeshTransform, NonScaledTransform);
                    MatrixUtilities.DecomposeSRTMatrix(GlobalTempValues.AnimateThread, tempM, tempScale, tempRot, tempTrans);
                    Rotation.GetYawPitchRollMatrix(tempRot, tempM);
                    ConnectionSpheres[RenderFrames[i].connectionIndex].UpdateWorld(tempTrans, tempM);
                }
                // Same bone world transform as for connections, but rotation and translation are
                // recombined into one unscaled matrix for the damage sphere.
                if (RenderFrames[i].damageIndex >= 0)
                {
                    tempM.SetAs_Multiply(RenderFrames[i].CombinedTransformationMatrix, MeshTransform, NonScaledTransform);
                    MatrixUtilities.DecomposeSRTMatrix(GlobalTempValues.AnimateThread, tempM, tempScale, tempRot, tempTrans);
                    Rotation.GetYawPitchRollMatrix(tempRot, tempM);
                    GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_Translation(tempTrans);
                    tempM.SetAs_Multiply(tempM, GlobalTempValues.AnimateThread.TempMatrix_1);
                    DamageSpheres[RenderFrames[i].damageIndex].SetNonScaledTransform(tempM);
                }
                // Here the frame matrix is multiplied only by MeshTransform, giving a body-local
                // placement plus the per-primitive offset. The primitive is initialised there,
                // then moved to world space with the physics body's current position and rotation.
                if (RenderFrames[i].collisionIndex >= 0)
                {
                    tempM.SetAs_Multiply(RenderFrames[i].CombinedTransformationMatrix, MeshTransform);
                    MatrixUtilities.DecomposeSRTMatrix(GlobalTempValues.AnimateThread, tempM, tempScale, tempRot, tempTrans);
                    Rotation.GetYawPitchRollMatrix(tempRot, tempM);
                    tempTrans.SetAs_Add(tempTrans, CollisionOffsets[RenderFrames[i].collisionIndex]);
                    CollisionPrimitives[RenderFrames[i].collisionIndex].Initialize(tempTrans, tempM);
                    PhysicsBody.GetPosition(tempTrans);
                    PhysicsBody.GetRotation(tempM);
                    CollisionPrimitives[RenderFrames[i].collisionIndex].UpdateWorld(tempTrans, tempM);
                    physicsAABBUpdate = true;
                }
            }
            // The AABB is regenerated once, after all collision primitives have moved, and only if
            // at least one did.
            if (physicsAABBUpdate)
                ((MadMan3DPhysics.RigidBody)PhysicsBody).GenerateAABB(); 

            //Relieve the stress of Normal Maps by translating down temporarily...
            GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_Identity();
            // AdjustInstrument lowers the drawn body instead of raising the avatar. Example: an
            // offset of 0.4 gives a translation of (0, -0.4, 0) applied after NonScaledTransform;
            // otherwise the identity leaves it unchanged.
            if (AvatarOverride != null && AvatarHeightMode == AvatarHeightModes.AdjustInstrument)
                GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_Translation(0, -AvatarOverride.GetYOffset(), 0);
            tempM.SetAs_Multiply(MeshTransform, NonScaledTransform, GlobalTempValues.AnimateThread.TempMatrix_1);
            SetRenderWorldAni(tempM);




            // The avatar is animated after this body's bones have been updated, so it reads this
            // tick's frames.
            if (AvatarOverride != null)
                AvatarOverride.Animate(SecondsElapsed, AnimationCollection.DefaultAnimation, BotRender.BoneFrames, boneNames);
            
        }

        public void GetBoneTransform(int BoneIndex, MatrixClass Result)
        {
            // The frame's combined matrix without MeshTransform or NonScaledTransform, which
            // Animate multiplies on to reach world space.
            Result.SetValue(RenderFrames[BoneIndex].CombinedTransformationMatrix);
        }

        public void GetBonePosition(int BoneIndex, Vector3Class Result)
        {
            // Overwrites the inherited tempM scratch matrix.
            GetBoneTransform(BoneIndex, tempM);
            tempM.GetTranslation(Result);
        }



        #endregion

        #region Extra Bone Rotations (used for ragdoll experiments)

        public Vector3Class[] ExtraBoneRotations
        {
            get
            {
                return InitExtraBoneRotations();
            }
        }
        private Vector3Class[] extraBoneRotations;
        /// <summary>
        /// Created lazily with one zero vector per frame and registered with the controller once.
        /// Later calls return the same array, so edits to its elements reach the controller.
        /// </summary>
        public Vector3Class[] InitExtraBoneRotations()
        {
            if (extraBoneRotations == null)
            {
                extraBoneRotations = new Vector3Class[RenderFrames.Length];
                for (int i = 0; i < RenderFrames.Length; ++i)
                    extraBoneRotations[i] = Vector3Class.Create(0, 0, 0);
                AniController.SetExtraBoneRotations(extraBoneRotations);
            }
            return extraBoneRotations;
        }

        #endregion

        #region Root Wrapper Methods

        public void ClearAnimationCache()
        {
            AnimationCollection.ClearAnimationCache();
        }

        public void LoadAnimationIntoMemory(EntityNameStruct AnimationName)
        {
            AniController.LoadAnimation(AnimationName);
        }

        /// <summary>
        /// No time events are passed, and KillFG defaults to AnimationInfo.DefaultKillFG.
        /// </summary>
        public void LoadBackgroundAnimation(AnimationInfo Info, float ToBGMergeTime, bool KillFG = AnimationInfo.DefaultKillFG)
        {
            AniController.ReplaceBackupAnimationSet(Info, ToBGMergeTime, null, null, KillFG, false);
        }
        public void LoadBackgroundAnimation(AnimationInfo Info, float ToBGMergeTime, AnimationTimeDelegateF TimeEvent, float EventTime, bool KillFG)
        {
            // Index 0 of the shared wrapper lists is replaced, so only the latest single event is
            // held.
            SingleTimeEventWrap[0] = TimeEvent;
            SingleEventTimeWrap[0] = EventTime;
            AniController.ReplaceBackupAnimationSet(Info, ToBGMergeTime, SingleTimeEventWrap, SingleEventTimeWrap, KillFG, false);
        }
        public void LoadBackgroundAnimation(AnimationInfo Info, float ToBGMergeTime, List<AnimationTimeDelegateF> TimeEvent, List<float> EventTime, bool KillFG)
        {
            AniController.ReplaceBackupAnimationSet(Info, ToBGMergeTime, TimeEvent, EventTime, KillFG, false);
        }
        public void LoadForegroundAnimation(AnimationInfo Info, float ToFGMergeTime, float FromFGMergeTime)
        {
            AniController.SetForegroundAnimationSet(Info, ToFGMergeTime, FromFGMergeTime, null, null, false);
        }
        public void LoadForegroundAnimation(AnimationInfo Info, float ToFGMergeTime, float FromFGMergeTime, bool RunDuringMerge)
        {
            AniController.SetForegroundAnimationSet(Info, ToFGMergeTime, FromFGMergeTime, null, null, RunDuringMerge);
        }
        public void LoadForegroundAnimation(AnimationInfo Info, float ToFGMergeTime, float FromFGMergeTime, AnimationTimeDelegateF TimeEvent, float EventTime)
        {
            // Same shared single-slot wrapper as the background overload.
            SingleTimeEventWrap[0] = TimeEvent;
            SingleEventTimeWrap[0] = EventTime;
            AniController.SetForegroundAnimationSet(Info, ToFGMergeTime, FromFGMergeTime, SingleTimeEventWrap, SingleEventTimeWrap, false);
        }
        /// <summary>
        /// The event fires when the clip ends: no play time passes float.MaxValue, and the
        /// controller fires the events left over once the clip is done.
        /// </summary>
        public void LoadForegroundAnimation(AnimationInfo Info, float ToFGMergeTime, float FromFGMergeTime, AnimationTimeDelegateF TimeEvent)
        {
            LoadForegroundAnimation(Info, ToFGMergeTime, FromFGMergeTime, TimeEvent, float.MaxValue);
        }
        public void LoadForegroundAnimation(AnimationInfo Info, float ToFGMergeTime, float FromFGMergeTime, List<AnimationTimeDelegateF> TimeEvent, List<float> EventTime)
        {
            AniController.SetForegroundAnimationSet(Info, ToFGMergeTime, FromFGMergeTime, TimeEvent, EventTime, false);
        }
        public void KillForegroundAnis()
        {
            AniController.KillForegroundAnis();
        }
        
        /// <summary>
        /// All timing properties read the controller's foreground or background state directly.
        /// </summary>
        public float ForegroundAnimationTime { get { return AniController.AnimationTime_FG; } }
        public float ForegroundAnimationDuration { get { return AniController.AnimationDuration_FG; } }
        public float ForegroundAnimationRemainingTime { get { return AniController.AnimationRemainingTime_FG; } }
        public bool HasForegroundAni { get { return AniController.HasForegroundAni; } }

        public float BackgroundAnimationTime { get { return AniController.AnimationTime_BG; } }
        public float BackgroundAnimationDuration { get { return AniController.AnimationDuration_BG; } }
        public float BackgroundAnimationRemainingTime { get { return AniController.AnimationRemainingTime_BG; } }

        public void UpdateBackGroundSpeedTweak(float SpeedTweak)
        {
            AniController.UpdateBGSpeedTweak(SpeedTweak);
        }

        #endregion  

        #region Dispose

        /// <summary>
        /// BotRender, AniController and AnimationCollection are the same objects in copies made by
        /// the copy constructor. Disposing any one body releases the frames, shaders and
        /// controller, and decrements the collection's reference count once.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            foreach (BotFrame frame in RenderFrames)
                frame.Dispose(GameInstance.RenderController);
            foreach (ShaderInfo shader in Shaders)
                shader.Dispose(GameInstance.RenderController);
            AniController.Dispose();
            AnimationCollection.DecrReference();
        }

        public string[] BoneNames
        {
            get { return boneNames; }
        }

        #endregion

        #region Creation stuff

        public void CreateAnimation(string SourceFileName, EntityNameStruct AnimationName)
        {
            // The file path comes from the animation name; FileMode.Create replaces any existing
            // file.
            NeoAnimation animation = InitialiseSingleAnimation(AnimationName.GetString(), SourceFileName);
            BinaryWriter bwriter = new BinaryWriter(new FileStream(GameFileUtilities.GetItemFileName(AnimationName, GameItemTypes.Animation, GameInstance), FileMode.Create));
            animation.Write(bwriter);
            bwriter.Close();
        }

        public void SetDefaultAni(string SourceFileName)
        {
            NeoAnimation animation = InitialiseSingleAnimation("DefaultAni", SourceFileName);
            // The parsed animation is clipped to a single frame before becoming the default in
            // both the collection and the controller.
            animation.ClipTo1Frame();
            AnimationCollection.DefaultAnimation = animation;
            AniController.UpdateDefaultAnimation(animation);
        }

        public NeoAnimation InitialiseSingleAnimation(string AnimationName, string SourceFileName)
        {
            NeoParser Parser = new NeoParser(AnimationName, SourceFileName);
            // The organiser pairs bone names with frames so the parser can map source bones onto
            // this body's frames.
            BoneOrganiser Organiser = new BoneOrganiser(BoneNames, RenderFrames);
            Parser.Parse(Organiser, DebugRenderFrames);
            return Parser.Result;            
        }

        public NeoAnimation DebugDefaultAnimation 
        {
            get { return AnimationCollection.DefaultAnimation; }
            set { AnimationCollection.DefaultAnimation = value; }
        }

        #endregion

        #region Wrapper methods

        /// <summary>
        /// True if any shader draws at the given order; IsAlphaBlended and IsShadowed likewise test
        /// for any shader.
        /// </summary>
        public override bool UseDrawOrder(DrawOrder DrawOrder)
        {
            foreach (ShaderInfo shader in Shaders)
                if (shader.AlphaSort == DrawOrder)
                    return true;
            return false;
        }

        public override bool IsAlphaBlended
        {
            get
            {
                foreach (ShaderInfo shader in Shaders)
                    if (shader.AlphaBlend)
                        return true;
                return false;
            }
        }

        public override bool IsShadowed
        {
            get
            {
                foreach (ShaderInfo shader in Shaders)
                    if (shader.ShadowIntensity > 0)
                        return true;
                return false;
            }
        }        

        /// <summary>
        /// Every shader switches to blending with an alpha test of 0 whatever the value; Alpha 1
        /// still draws blended.
        /// </summary>
        public override void SetAlpha(float Alpha)
        {
            foreach (ShaderInfo shader in Shaders)
            {
                shader.Alpha = Alpha;
                shader.AlphaTest = 0;
                shader.AlphaBlend = true;                
            }
        }

        public NeoAnimation GetAnimationInfo(EntityNameStruct Name)
        {
            return AniController.GetAnimationInfo(Name);
        }

        public void SwitchMesh(int Index, string NewMeshName)
        {
            // Index is a shader (mesh) index, as for SwitchTexture.
            BotRender.SwitchMesh(GameInstance.RenderController, Index, NewMeshName);
        }

        public void SwitchTexture(int Index, string NewTextureName)
        {
            BotRender.SwitchTexture(GameInstance.RenderController, Index, NewTextureName);
        }

        public override void RemoveCollisionPrimitive(int Index)
        {
            // Frame indices are renumbered before the base removes the primitive. Example:
            // removing 2 moves frames pointing at 3 down to 2, sets frames at 2 to -1 so Animate
            // skips them, and leaves lower ones unchanged.
            for (int i = 0; i < RenderFrames.Length; ++i)
            {
                if (RenderFrames[i].collisionIndex > Index)
                    RenderFrames[i].collisionIndex--;
                else if (RenderFrames[i].collisionIndex == Index)
                    RenderFrames[i].collisionIndex = -1;
            }
            base.RemoveCollisionPrimitive(Index);
        }

        public override void RemoveDamageSphere(int Index)
        {
            // Same renumbering as for collision primitives, applied to damage spheres.
            for (int i = 0; i < RenderFrames.Length; ++i)
            {
                if (RenderFrames[i].damageIndex > Index)
                    RenderFrames[i].damageIndex--;
                else if (RenderFrames[i].damageIndex == Index)
                    RenderFrames[i].damageIndex = -1;
            }
            base.RemoveDamageSphere(Index);
        }

        public override void RemoveConnection(int Index)
        {
            // Same renumbering, applied to connection spheres.
            for (int i = 0; i < RenderFrames.Length; ++i)
            {
                if (RenderFrames[i].connectionIndex > Index)
                    RenderFrames[i].connectionIndex--;
                else if (RenderFrames[i].connectionIndex == Index)
                    RenderFrames[i].connectionIndex = -1;
            }
            base.RemoveConnection(Index);
        }


        public override void StoreTransformForReset()
        {
            base.StoreTransformForReset();
            // The render world is rebuilt without the avatar offset that Animate may apply; Reset
            // does the same.
            tempM.SetAs_Multiply(MeshTransform, NonScaledTransform);
            SetRenderWorldAni(tempM);
        }
        public override void Reset()
        {
            base.Reset();
            tempM.SetAs_Multiply(MeshTransform, NonScaledTransform);
            SetRenderWorldAni(tempM);
        }

        #endregion

        #region Light Work

        protected void LightCheck_Ani()
        {
            // Tests the scene's next active lights against the physics AABB. The local arrays have
            // four slots, so the list must hold at most four lights.
            List<GameLight> lights = GameInstance.Scene.ActiveLights_Next;
            LightIntersectionCount_Local = 0;
            MaxLightIntersection_Local = 0;
            for (int i = 0; i < lights.Count; ++i)
            {
                LightIntersections_Local[i] = lights[i].IntersectionTest(((MadMan3DPhysics.RigidBody)PhysicsBody).AABB_min, ((MadMan3DPhysics.RigidBody)PhysicsBody).AABB_max);
                if (LightIntersections_Local[i])
                {
                    LightIntersectionIndices_Local[LightIntersectionCount_Local] = i;
                    // One past the highest hitting light. Example: lights 0 and 2 hit, giving
                    // indices [0, 2], a count of 2 and a max of 3. Index slots past the count keep
                    // stale values.
                    MaxLightIntersection_Local = i + 1;
                    LightIntersectionCount_Local++;
                }
            }
            if (MaxLightIntersection_Local >= 4)
                MaxLightIntersection_Local = 4;
        }
        protected void LightCheck_Render()
        {
            for (int i = 0; i < Shaders.Length; ++i)
            {
                // Each shader's light arrays must be at least four entries long for CopyTo to
                // succeed.
                LightIntersections_Local.CopyTo(Shaders[i].LightIntersections, 0);
                LightIntersectionIndices_Local.CopyTo(Shaders[i].LightIntersectionIndices, 0);
                Shaders[i].LightIntersectionCount = LightIntersectionCount_Local;
                Shaders[i].MaxLightIntersection = MaxLightIntersection_Local;
            }
        }

        public void SetBonesFromAnimation(AnimationInfo Animation, int Time)
        {
            AniController.SetBonesFromAnimation(Animation, Time);
        }

        public override void SetAsImageWarp(float Warp, float Blend, float Brightness)
        {
            foreach (ShaderInfo shader in Shaders)
            {
                // Each shader's current effect is freed before the image warp effect is loaded.
                GameInstance.RenderController.FreeEffect(shader.EffectID);
                shader.Effect = StandardShaders.ImageWarp;
                // The shader is moved to the ImageWarp draw order. Blend is stored as Alpha, and
                // AlphaTest is set to -1.
                shader.EffectID = GameInstance.RenderController.LoadEffect(shader.Effect, true, (string)null);
                shader.AlphaBlend = false;
                shader.AlphaSort = DrawOrder.ImageWarp;
                shader.TextureUpdate = true;
                shader.Alpha = Blend;
                shader.Warp = Warp;
                shader.WarpBrightness = Brightness;
                shader.AlphaTest = -1;
            }
        }

        #endregion       

        #region New Heist2 things
        /// <summary>
        /// Four slots each, matching the lights LightCheck_Ani can record; the render side copies
        /// them into shaders.
        /// </summary>
        public bool[] LightIntersections_Local = new bool[4];
        public int[] LightIntersectionIndices_Local = new int[4];
        public int LightIntersectionCount_Local;
        public int MaxLightIntersection_Local;

        protected GameAnimatedBody(GameInstance MojiWorldInstance)
            : base(MojiWorldInstance)
        {            
            // Creates slot 0 of the single-event wrappers that the event overloads overwrite.
            SingleTimeEventWrap.Add((AnimationTimeDelegateF)null);
            SingleEventTimeWrap.Add(0);
        }

        protected GameAnimatedBody(GameAnimatedBody Base)
            : base(Base)
        {
            // Shares the renderer, controller, collection, bone names and LastWorldUpdate with
            // Base rather than creating new ones.
            AnimationCollection = Base.AnimationCollection;
            BotRender = Base.BotRender;
            AniController = Base.AniController;
            boneNames = Base.boneNames;
            SingleTimeEventWrap.Add((AnimationTimeDelegateF)null);
            SingleEventTimeWrap.Add(0);
            LastWorldUpdate = Base.LastWorldUpdate;
        }

        public GameAnimatedBody(GameInstance MojiWorldInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(MojiWorldInstance, breader, ItemName)
        {
            // Render Frames 
            BotFrame[] RenderFrames = new BotFrame[breader.ReadInt32()];
            // Each frame is preceded by a presence flag, so entries can stay null; Write emits the
            // same layout.
            for (int i = 0; i < RenderFrames.Length; ++i)
                if (breader.ReadBoolean())
                    RenderFrames[i] = new BotFrame(breader);
            
            AnimationCollection = AnimationCollection.LoadCollection(new AnimationCollection(breader), this.ItemName, InheritedItemName, MojiWorldInstance, true);
            boneNames = SerialUtilities.ReadStringArray(breader);
            // A non-empty name marks its frame as named, so boneNames must not be longer than the
            // frame array, and named indices need non-null frames.
            for (int i = 0; i < boneNames.Length;++i )
                if(!string.IsNullOrEmpty(boneNames[i]))
                    RenderFrames[i].IsNamedBone = true;

            // MeshRenders
            ShaderInfo[] MeshRenders = new ShaderInfo[breader.ReadInt32()];
            string ShaderEffectName = null;
            for (int i = 0; i < MeshRenders.Length; ++i)
            {   
                // With ShareEffects, the effect name is the item name plus the shader index, for
                // example "Bot" and 2 give "Bot2"; otherwise null is passed.
                if (ShareEffects)
                    ShaderEffectName = ItemName.GetString() + i;
                MeshRenders[i] = new ShaderInfo(MojiWorldInstance.RenderController, breader, true, ShaderEffectName);
            }

            BotRender = new NeoBotRender(RenderFrames, MeshRenders);
            // Sized to the shader count, matching the per-shader indexing in Draw.
            LastWorldUpdate = new bool[MeshRenders.Length];


            // The controller writes bone matrices into the same frame array the renderer draws
            // from.
            AniController = new UltimateController(AnimationCollection, boneNames.Length, AnimationCollection.DefaultAnimation, RenderFrames, this);          


            SingleTimeEventWrap.Add((AnimationTimeDelegateF)null);
            SingleEventTimeWrap.Add(0);
        }
                

        public override void Write(BinaryWriter bwriter)
        {
            // Mirrors the loading constructor's read order exactly, so changing one side requires
            // the same change on the other.
            base.Write(bwriter);
            bwriter.Write(RenderFrames.Length);
            for (int i = 0; i < RenderFrames.Length; ++i)
            {
                if (RenderFrames[i] == null)
                    bwriter.Write(false);
                else
                {
                    bwriter.Write(true);
                    RenderFrames[i].Write(bwriter);
                }
            }

            AnimationCollection.Write(bwriter);
            SerialUtilities.Write(bwriter, BoneNames);
            bwriter.Write(Shaders.Length);
            for (int i = 0; i < Shaders.Length; ++i)
                Shaders[i].Write(bwriter);
        }

        #endregion

        #region MORE SII 

        public string DamageSphereSearch(MadMan3DPhysics.Body PhysicsBody)
        {
            // Matches by reference against the parallel name array, and returns null when no
            // sphere matches.
            for (int i = 0; i < DamageSpheres.Length; ++i)
                if (DamageSpheres[i] == PhysicsBody)
                    return DamageSphereNames[i];
            return null;
        }
        public MadMan3DPhysics.Body GetDamageSphere(string Name)
        {
            // Name comparison is ordinal string equality, and an unknown name throws.
            for(int i = 0; i < DamageSphereNames.Length; ++i)
                if(DamageSphereNames[i] == Name)
                    return DamageSpheres[i];
            throw new Exception("Bad Damage Sphere Name : " + Name);            
        }

        public MadMan3DPhysics.Body[] DebugDamageSpheres
        {
            get { return DamageSpheres; }
        }

        #endregion

        #region Import Animation

        public void ImportAnimationState(GameAnimatedBody otherBody)
        {
            //Copy all of the matrices
            for (int RenderFrameIndex = 0; RenderFrameIndex < RenderFrames.Length; ++RenderFrameIndex)
                RenderFrames[RenderFrameIndex].SetCombinedTransformationMatrix(otherBody.RenderFrames[RenderFrameIndex].CombinedTransformationMatrix);

            //Copy the last game animation controller states/
            AniController.ImportAnimationState(otherBody.AniController);
            // The visibility result is copied too, so this body draws or culls as the source did.
            VisibleCheckResult = otherBody.VisibleCheckResult;
        }

        #endregion

        #region Naive FillIn based on names

        /// <summary>
        /// Index is a shader index, for both mesh and texture names.
        /// </summary>
        public string GetMeshName(int index) { return Shaders[index].MeshName; }
        public string GetTextureName(int index) { return Shaders[index].BaseTextureName; }

        #endregion

        #region Speed Hotfixes

        public void SetAnimationSpeedTweak(float SpeedTweak)
        {
            // Sets the controller's global speed factor; the BG variants below affect the
            // background animation only.
            AniController.GlobalSpeedTweak = SpeedTweak;
        }

        public void SetCurrentBGAnimationSpeedTweak(float SpeedTweak)
        {
            AniController.SetCurrentBGAnimationSpeedTweak(SpeedTweak);
        }
        public void EnableAnimationThreadOverride()
        {
            AniController.EnableAnimationThreadOverride();            
        }
        public void EnableExtraRenderBoneMatrices()
        {
            AniController.EnableExtraRenderBoneMatrices();
        }
        public void ClearForegroundAnimationCallbacks()
        {
            AniController.ClearForegroundAnimationCallbacks();
        }

        public bool IsCurrentBGAnimation(AnimationInfo Ani)
        {
            return AniController.IsCurrentBGAnimation(Ani);
        }
        public bool IsCurrentAnimation(AnimationInfo Ani)
        {
            return AniController.IsCurrentAnimation(Ani);
        }

        #endregion

        #region Bone counts
        public int GetShaderBoneCount(int Index)
        {
            // Returns the bone matrix count of the first frame whose mesh list contains the shader
            // index, and throws if no frame references it.
            for(int i = 0; i < RenderFrames.Length; ++i)
            {
                if (RenderFrames[i].meshIndices != null && RenderFrames[i].meshIndices.Length > 0)
                {
                    for (int j = 0; j < RenderFrames[i].meshIndices.Length; ++j)
                    {
                        if(RenderFrames[i].meshIndices[j] == Index)
                        {
                            return RenderFrames[i].BoneMatrices.Length;
                        }                        
                    }
                }
            }
            throw new Exception("Ani Body Cant find shader bone count sio8y");
        }

        #endregion
    }
}
