/*
 * Draws an animated body from its frame array and a shader array indexed by mesh index, and can
 * also draw the bone hierarchy as debug spheres. Draw filters each frame's mesh indices and hands
 * every surviving shader, with that frame's current render bone matrices, to the render
 * controller. SwitchMesh and SwitchTexture replace a resource on one shader entry, loading the new
 * one before releasing the old. DebugDrawBones creates its sphere shader on first use and then
 * walks the frame tree from frame 0 through Sibling and FirstChild links.
 */
#region Using Statements

using MadMan3D.Definitions;
using MadMan3D.Definitions.MadMesh;
using MadMan3D.Definitions.MadShaders;
using Base3DWrappers;
using System.Collections.Generic;

#endregion

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Rendering
{
    public class NeoBotRender
    {
        /// <summary>
        /// Indexed by the values in each frame's meshIndices.
        /// </summary>
        public MadMan3D.Definitions.MadShaders.ShaderInfo[] Shaders;

        BotFrame[] boneFrames;

        MatrixClass RenderParent = MatrixClass.CreateFromIdentity();
        MadMan3D.Definitions.MadShaders.ShaderInfo DebugBoneShader = null;
        bool DebugBonesInitialized = false;

        public NeoBotRender(BotFrame[] boneFrames, MadMan3D.Definitions.MadShaders.ShaderInfo[] Shaders)
        {
            this.boneFrames = boneFrames;
            this.Shaders = Shaders;
        }

        public void SwitchMesh(RenderControllerInterface RenderController, int Index, string NewMeshName)
        {
            // The new mesh is loaded before the old ID is freed; an empty or null name leaves the
            // entry at -1, which QuickDraw skips.
            int OldMeshID = Shaders[Index].MeshID;

            if (string.IsNullOrEmpty(NewMeshName))
            {
                Shaders[Index].MeshID = -1;
            }
            else
            {
                Shaders[Index].MeshID = RenderController.LoadMesh(ref NewMeshName);
            }

            RenderController.FreeMesh(OldMeshID);
        }

        public void SwitchTexture(RenderControllerInterface RenderController, int Index, string NewTextureName)
        {
            int OldTextureID = Shaders[Index].BaseTextureID;

            if (string.IsNullOrEmpty(NewTextureName))
            {
                Shaders[Index].BaseTextureID = -1;
            }
            else
            {
                Shaders[Index].BaseTextureID = RenderController.LoadStandardTexture(ref NewTextureName);
            }

            // Only a non-negative ID is freed, so clearing an already empty slot releases nothing.
            if (OldTextureID >= 0)
            {
                RenderController.FreeTexture(OldTextureID);
            }
        }

        public BotFrame[] BoneFrames
        {
            get { return boneFrames; }
        }

        #region draw functions

        public void Draw(RenderControllerInterface RenderController, MatrixClass RenderWorld, int SelectedMesh, bool RenderWireFrame,
            int CurrentPass, DrawOrder Level, List<int> skipMeshes)
        {
            QuickDraw(RenderController, RenderWorld, SelectedMesh, RenderWireFrame, CurrentPass, Level, skipMeshes);
        }

        void QuickDraw(RenderControllerInterface RenderController, MatrixClass RenderWorld, int SelectedMesh, bool RenderWireFrame,
            int CurrentPass, DrawOrder Level, List<int> skipMeshes)
        {
            for (int count = 0; count < BoneFrames.Length; count++)
            {
                BotFrame tempFrame = BoneFrames[count];

                if (tempFrame != null && tempFrame.meshIndices != null && tempFrame.meshIndices.Length > 0)
                {
                    foreach (int index in tempFrame.meshIndices)
                    {
                        // A SelectedMesh of -1 draws every mesh index; any other value draws only
                        // that one.
                        if (SelectedMesh == -1 || index == SelectedMesh)
                        {
                            if (Shaders[index].MeshID >= 0)
                            {
                                // Level 0 matches every AlphaSort value; any other level draws
                                // only shaders sorted into it.
                                if (Level == 0 || Shaders[index].AlphaSort == Level)
                                {
                                    if (skipMeshes == null || (skipMeshes != null && !skipMeshes.Contains(index)))
                                    {
                                        // ShaderInfo is a reference type here, so the settings
                                        // below are written into the stored shader entry and
                                        // persist after the call.
                                        MadMan3D.Definitions.MadShaders.ShaderInfo tempSHader = Shaders[index];

                                        tempSHader.RenderWireFrame = RenderWireFrame;
                                        // Fetching the render matrices per mesh also takes any
                                        // bone set the frame has newly published.
                                        tempSHader.Bones = tempFrame.GetRenderBoneMatrices();

                                        // Pass 0 is always drawn; a later pass is drawn only by
                                        // shaders with more passes than its number, so CurrentPass
                                        // 1 needs TotalPasses of at least 2.
                                        if (CurrentPass == 0)
                                        {
                                            RenderController.Render(tempSHader, RenderWorld);
                                        }
                                        else if (tempSHader.TotalPasses > CurrentPass)
                                        {
                                            tempSHader.Pass = CurrentPass;
                                            RenderController.Render(tempSHader, RenderWorld);

                                            // Resetting Pass keeps the stored shader on pass 0 for
                                            // later pass-0 draws.
                                            tempSHader.Pass = 0;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region debug draw functions

        public void DebugDrawBones(RenderControllerInterface RenderController, MatrixClass World, int selected_bone, float bone_scale)
        {
            // World is copied into a field matrix so the whole recursion uses one world value.
            RenderParent.SetValue(World);

            if (!DebugBonesInitialized)
            {
                DebugBonesInitialized = true;

                // Create a shader to render the bones
                DebugBoneShader = new ShaderInfo();
                DebugBoneShader.EffectID = RenderController.LoadEffect(StandardShaders.BasicColor);
                DebugBoneShader.Pass = 0;
                DebugBoneShader.MaterialStruct = MadMan3D.Definitions.MadMaterial.MaterialClass.DefaultMaterial;
                DebugBoneShader.LightingOn = true;
                DebugBoneShader.MeshID = RenderController.LoadMesh(MadPrimitives.Sphere);
            }

            // Recursively render the bone hierarchy.
            DrawBones(RenderController, RenderParent, -1, 0, selected_bone, bone_scale);
        }

        /// <summary>
        /// Draws one frame and its link to the parent, then recurses over the sibling chain with
        /// the same parent and over the first child with this frame as parent. Each sibling adds a
        /// level of recursion, so a long sibling chain means deep recursion.
        /// </summary>
        void DrawBones(RenderControllerInterface RenderController, MatrixClass World, int parent_index, int frame_index, int selected_bone, float bone_scale)
        {
            BotFrame pFrame = BoneFrames[frame_index];
            // Starting from the origin, transforming by the combined matrix gives the frame's
            // position.
            Vector3Class result = Vector3Class.Create(0, 0, 0);

            // Transforms a point.
            result.TransformCoordinate(BoneFrames[frame_index].CombinedTransformationMatrix);

            // Setup the bone world.  This is used to transform the matrix M to the
            // position and orientaion of the current bone frame.
            MatrixClass bone_world = MatrixClass.Create();

            // The selected bone is drawn green at twice bone_scale and the others red at
            // bone_scale; scale, translation to the bone position and World are combined in that
            // order into bone_world.
            if (frame_index == selected_bone)
            {
                DebugBoneShader.MaterialStruct.Diffuse.SetAs_Green();

                GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(2 * bone_scale, 2 * bone_scale, 2 * bone_scale);
                GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Translation(result);

                bone_world.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1, GlobalTempValues.RenderThread.TempMatrix_2, World);
            }
            else
            {
                DebugBoneShader.MaterialStruct.Diffuse.SetAs_Red();

                GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(bone_scale, bone_scale, bone_scale);
                GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Translation(result);

                bone_world.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1, GlobalTempValues.RenderThread.TempMatrix_2, World);
            }

            // Render the frame.
            RenderController.Render(DebugBoneShader, bone_world);

            // If there's a parent here, attach it to our location on the mesh by a series of spheres.
            if (parent_index >= 0)
            {
                Vector3Class parent_result = Vector3Class.Create();
                parent_result.TransformCoordinate(BoneFrames[parent_index].CombinedTransformationMatrix);

                // dx, dy and dz run from the parent's position to this frame's.
                float dx = -parent_result.X + result.X;
                float dy = -parent_result.Y + result.Y;
                float dz = -parent_result.Z + result.Z;
                float length = (float)System.Math.Sqrt(dx * dx + dy * dy + dz * dz);

                DebugBoneShader.MaterialStruct.Diffuse.SetAs_Blue();

                // Link spheres are placed every bone_scale along the segment, starting one step
                // from the parent, and shrink linearly toward the child. With bone_scale 1 and
                // length 4 they sit at offsets 1, 2 and 3 with scales 0.375, 0.25 and 0.125; a
                // length of bone_scale or less draws no link.
                float offset = bone_scale;
                while (offset < length)
                {
                    float smaller_scale = ((1 - (offset / length)) * bone_scale) / 2;
                    GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(smaller_scale, smaller_scale, smaller_scale);
                    GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Translation(
                        parent_result.X + (dx * offset) / length,
                        parent_result.Y + (dy * offset) / length,
                        parent_result.Z + (dz * offset) / length);
                    bone_world.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1, GlobalTempValues.RenderThread.TempMatrix_2, World);
                    RenderController.Render(DebugBoneShader, bone_world);

                    offset += bone_scale;
                }
            }

            // Render all siblings.
            if (pFrame.Sibling >= 0)
            {
                DrawBones(RenderController, World, parent_index, pFrame.Sibling, selected_bone, bone_scale);
            }

            // Render all children.
            if (pFrame.FirstChild >= 0)
            {
                DrawBones(RenderController, World, frame_index, pFrame.FirstChild, selected_bone, bone_scale);
            }
        }

        #endregion
    }
}
