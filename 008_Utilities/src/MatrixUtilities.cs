using Base3DWrappers;
using Microsoft.Xna.Framework;

namespace Utilities
{
    public static class MatrixUtilities
    {
        /// <summary>
        /// Splits Matrix = Scale * Rotation * Translation into the scale, the rotation's yaw,
        /// pitch and roll (as Rotation.GetYawPitchRollMatrix reads them) and the translation.
        /// Temps.TempMatrix_4 is used as scratch; the outputs may be Temps' vectors.
        /// </summary>
        public static void DecomposeSRTMatrix(GlobalTempValues Temps, MatrixClass Matrix, Vector3Class Scale, Vector3Class YawPitchRoll, Vector3Class Translation)
        {
            Vector3 S, T;
            Quaternion R;
            Matrix.BaseMatrix.Decompose(out S, out R, out T);

            MatrixClass RotationMatrix = Temps.TempMatrix_4;
            Microsoft.Xna.Framework.Matrix.CreateFromQuaternion(ref R, out RotationMatrix.BaseMatrix);
            Rotation.DecomposeYawPitchRoll(ref RotationMatrix.BaseMatrix, YawPitchRoll);

            Scale.BaseVector = S;
            Translation.BaseVector = T;
        }
    }
}
