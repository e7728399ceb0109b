using Base3DWrappers;
using MadMan3D.Definitions.MadCamera;
using Microsoft.Xna.Framework;

namespace MadMan3D.Definitions
{
    /// <summary>
    /// Rotations that turn a flat item (facing +Z) toward the camera.
    /// </summary>
    public static class Utilities3D
    {
        /// <summary>
        /// Writes into Result the rotation of a billboard at Position, as XNA builds one: its +Z
        /// points from the camera to the item and its up follows the camera's. The temporaries
        /// are scratch space.
        /// </summary>
        public static void Billboard(RenderCameraManager Camera, Vector3Class Position, MatrixClass Result, MatrixClass Temp1, MatrixClass Temp2, Vector3Class TempV)
        {
            TempV.SetAs_Subtract(Camera.Position, Position);
            Result.BaseMatrix = Matrix.CreateBillboard(Vector3.Zero, TempV.BaseVector, Camera.TangentUpVector.BaseVector, Camera.DirectionVector.BaseVector);
        }

        /// <summary>
        /// Writes into Result the turn about Y only that faces Position toward the camera, so the
        /// item stays upright.
        /// </summary>
        public static void Render_BillboardLevel(RenderCameraManager Camera, Vector3Class Position, MatrixClass Result)
        {
            Vector3 Away = Camera.Position.BaseVector - Position.BaseVector;
            Result.SetAs_RotationY((float)System.Math.Atan2(Away.X, Away.Z));
        }
    }
}
