using System;
using Base3DWrappers;
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Rendering;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure;
using MadMan3D.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace GameMainLoop
{
    /// <summary>
    /// A gamer's avatar worn by a band member's body. The body's animated bone frames pose an
    /// AvatarRenderer, which is drawn with the body's world matrix, the scene camera and the
    /// global lights. Animate runs on the animation thread and Render on the render thread, so
    /// the posed bones and the renderer are swapped under one lock.
    /// </summary>
    public class Avatar : AvatarInterface, IDisposable
    {
        private GameInstance GameInstance;
        private AvatarDescription avatarDescription;
        private AvatarRenderer AvatarRenderer;
        private AvatarExpression Expression = new AvatarExpression();
        private AvatarExpressions CurrentExpression;
        private Matrix[] AniBones = new Matrix[AvatarAnimation.BoneCount];
        private Matrix[] RenderBones = new Matrix[AvatarAnimation.BoneCount];
        private int DebugBone = -1;

        public Avatar(GameInstance GameInstance, AvatarDescription AvatarDescription)
        {
            this.GameInstance = GameInstance;
            Reset();
            this.AvatarDescription = AvatarDescription;
        }

        /// <summary>
        /// Setting a new description swaps in a renderer made from it, keeping the current pose.
        /// </summary>
        public AvatarDescription AvatarDescription
        {
            get { return avatarDescription; }
            set
            {
                AvatarRenderer NewRenderer = new AvatarRenderer(value, true);
                AvatarRenderer OldRenderer;
                lock (RenderBones)
                {
                    OldRenderer = AvatarRenderer;
                    AvatarRenderer = NewRenderer;
                    avatarDescription = value;
                }
                if (OldRenderer != null)
                    OldRenderer.Dispose();
            }
        }

        /// <summary>
        /// Bone i of the body drives avatar bone i, each as its transform relative to its parent
        /// frame. Bones past the avatar skeleton are ignored.
        /// </summary>
        public void Animate(float SecondsElapsed, NeoAnimation DefaultAni, BotFrame[] botFrame, string[] LocalBoneNames)
        {
            int Count = Math.Min(botFrame.Length, AniBones.Length);
            for (int i = 0; i < Count; i++)
            {
                Matrix Bone = botFrame[i].CombinedTransformationMatrix.BaseMatrix;
                int Parent = botFrame[i].Parent;
                if (Parent >= 0)
                    Bone = Bone * Matrix.Invert(botFrame[Parent].CombinedTransformationMatrix.BaseMatrix);
                AniBones[i] = Bone;
            }
            lock (RenderBones)
            {
                Array.Copy(AniBones, RenderBones, Count);
            }
        }

        /// <summary>
        /// Draws the avatar at RenderWorldRender. The avatar renderer takes one directional light,
        /// so the global light stands for the intersecting scene lights.
        /// </summary>
        public void Render(MatrixClass RenderWorldRender, bool[] IntersectingLights)
        {
            lock (RenderBones)
            {
                if (!AvatarRenderer.IsLoaded)
                    return;

                AvatarRenderer.World = RenderWorldRender.BaseMatrix;
                AvatarRenderer.View = GameInstance.RenderController.Camera.View.BaseMatrix;
                AvatarRenderer.Projection = GameInstance.RenderController.Camera.Projection.BaseMatrix;
                AvatarRenderer.AmbientLightColor = MadRendererBase.AmbientLightColor.BaseVector;
                AvatarRenderer.LightColor = MadRendererBase.LightColor.BaseVector;
                AvatarRenderer.LightDirection = Vector3.Normalize(MadRendererBase.LightDirection.BaseVector);
                AvatarRenderer.Draw(RenderBones, Expression);
            }
        }

        public void SetDebugBone(int SelectedBone)
        {
            DebugBone = SelectedBone;
        }

        /// <summary>
        /// Back to the bind pose with a neutral face.
        /// </summary>
        public void Reset()
        {
            DebugUpd8BindPose();
            SetExpression(AvatarExpressions.Neutral);
        }

        public void DebugUpd8BindPose()
        {
            lock (RenderBones)
            {
                for (int i = 0; i < AniBones.Length; i++)
                {
                    AniBones[i] = Matrix.Identity;
                    RenderBones[i] = Matrix.Identity;
                }
            }
        }

        /// <summary>
        /// The offset from the standard skeleton's height. The avatar descriptions here carry no
        /// body height, so every avatar stands at the standard height.
        /// </summary>
        public float GetYOffset()
        {
            return 0;
        }

        public void SetExpression(AvatarExpressions Expression)
        {
            CurrentExpression = Expression;
        }

        public void Dispose()
        {
            lock (RenderBones)
            {
                AvatarRenderer.Dispose();
            }
        }
    }
}
