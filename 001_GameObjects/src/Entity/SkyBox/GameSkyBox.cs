using System.IO;
using Base3DWrappers;
using MadMan3D.Definitions.MadCamera;
using MadMan3D.Definitions.MadShaders;
using Utilities;

namespace GameObjects.Entity.SkyBox
{
    /// <summary>
    /// The scene's sky: one mesh that is kept centred on the camera and drawn first, before the
    /// initial pass. The scene holds it apart from its other nodes, so it is never culled or sorted.
    /// </summary>
    public class GameSkyBox : GameObject
    {
        protected ShaderInfo Shader;

        MatrixClass nonScaledTransform = MatrixClass.CreateFromIdentity();
        MatrixClass RenderWorld = MatrixClass.CreateFromIdentity();

        /// <summary>
        /// Field order here must match Write: the GameObject header, then the mesh shader.
        /// </summary>
        public GameSkyBox(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            Shader = new ShaderInfo(GameInstance.RenderController, breader, true);
        }

        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            Shader.Write(bwriter);
        }

        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.SkyBox; }
        }

        /// <summary>
        /// The sky box keeps its own rotation and is moved to the camera position each frame, so
        /// the camera can never reach its walls.
        /// </summary>
        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);
            nonScaledTransform.GetTranslation(tempV);
            tempV.SetAs_Subtract(GameInstance.RenderController.Camera.Position, tempV);
            tempM.SetAs_Translation(tempV);
            tempM.SetAs_Multiply(nonScaledTransform, tempM);
            SetNonScaledTransform(tempM);
        }

        public void DrawSkybox(bool DrawWireFrame)
        {
            Shader.RenderWireFrame = DrawWireFrame;
            lock (RenderWorld)
            {
                GameInstance.RenderController.Render(Shader, RenderWorld);
            }
        }

        public override void Draw(DrawOrder Level)
        {
            DrawSkybox(false);
        }

        public override MatrixClass NonScaledTransform
        {
            get { return nonScaledTransform; }
        }

        public override void SetNonScaledTransform(MatrixClass Value)
        {
            nonScaledTransform.SetValue(Value);
            lock (RenderWorld)
            {
                RenderWorld.SetValue(Value);
            }
            Shader.WorldUpdate = true;
        }

        /// <summary>
        /// Drawn by the scene through DrawSkybox, so it adds nothing to the draw lists.
        /// </summary>
        public override void GetDrawableObjects(ExtendableArray<AlphaMeshClass>[] MeshLevels)
        {
        }

        public override bool IsVisibleByCamera()
        {
            return true;
        }

        public override bool IsVisibleByCamera(CameraInfo Camera)
        {
            return true;
        }

        public override void Dispose()
        {
            base.Dispose();
            Shader.Dispose(GameInstance.RenderController);
        }
    }
}
