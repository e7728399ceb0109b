using System;
using Base3DWrappers;

namespace Utilities
{
    /// <summary>
    /// Heading helpers. Angles are radians, and those returned lie in [0, 2PI). A facing of
    /// horizontal angle H and vertical angle V is the local +X axis turned by RotationZ(V) and
    /// then RotationY(H), as GameBody builds its facing rotation: +X is H = 0, -Z is H = PI/2 and
    /// +Y is V = PI/2. Yaw, pitch and roll vectors hold pitch in X, yaw in Y and roll in Z, as
    /// MatrixClass.SetAs_RotationYawPitchRoll reads them.
    /// </summary>
    public static class Rotation
    {
        private const float TwoPI = 2f * FloatMath.PI;

        public static void GetYawPitchRollMatrix(Vector3Class YawPitchRoll, MatrixClass Result)
        {
            Result.SetAs_RotationYawPitchRoll(YawPitchRoll);
        }

        /// <summary>
        /// Inverse of GetYawPitchRollMatrix for an unscaled rotation; translation is ignored.
        /// </summary>
        public static void DecomposeYawPitchRoll(MatrixClass Matrix, Vector3Class YawPitchRoll)
        {
            DecomposeYawPitchRoll(ref Matrix.BaseMatrix, YawPitchRoll);
        }

        /// <summary>
        /// The yaw-pitch-roll matrix is RotZ(roll) * RotX(pitch) * RotY(yaw), whose third row is
        /// (cos p sin y, -sin p, cos p cos y) and whose second column starts (sin r cos p,
        /// cos r cos p). Looking straight up or down leaves yaw and roll on one axis, so roll is
        /// taken as 0 there.
        /// </summary>
        internal static void DecomposeYawPitchRoll(ref Microsoft.Xna.Framework.Matrix M, Vector3Class YawPitchRoll)
        {
            float Pitch = MathF.Asin(Math.Clamp(-M.M32, -1f, 1f));
            float Yaw, Roll;
            if (MathF.Abs(M.M32) < 0.99999f)
            {
                Yaw = MathF.Atan2(M.M31, M.M33);
                Roll = MathF.Atan2(M.M12, M.M22);
            }
            else
            {
                Yaw = MathF.Atan2(-M.M13, M.M11);
                Roll = 0;
            }
            YawPitchRoll.SetValue(Pitch, Yaw, Roll);
        }

        /// <summary>
        /// The facing that Matrix turns the local +X axis to: its first row.
        /// </summary>
        public static void GetDirectionVector(MatrixClass Matrix, Vector3Class Result)
        {
            Result.SetValue(Matrix.M11, Matrix.M12, Matrix.M13);
        }

        /// <summary>
        /// Builds the rotation that turns +X to Direction: VerticalResult is RotationZ of the
        /// vertical angle and Result that times RotationY of the horizontal angle. Temp is scratch.
        /// </summary>
        public static void GetRotationMatrix(Vector3Class Direction, Vector3Class Temp, MatrixClass VerticalResult, MatrixClass Result)
        {
            float Vertical = Vertical_Rotation(Direction, Temp);
            float Horizontal = Horizantal_Rotation(Direction);
            VerticalResult.SetAs_RotationZ(Vertical);
            Result.SetAs_RotationY(Horizontal);
            Result.SetAs_Multiply(VerticalResult, Result);
        }

        public static float Horizantal_Rotation(Vector3Class Direction)
        {
            return NormalizeAngle(MathF.Atan2(-Direction.Z, Direction.X));
        }

        /// <summary>
        /// Elevation of Direction above the XZ plane, e.g. PI/2 straight up and 3PI/2 straight
        /// down. Temp receives the XZ part of Direction.
        /// </summary>
        public static float Vertical_Rotation(Vector3Class Direction, Vector3Class Temp)
        {
            float XZLength;
            Temp.SetValue(Direction.X, 0, Direction.Z);
            Vector3Class.Length(Temp, out XZLength);
            return NormalizeAngle(MathF.Atan2(Direction.Y, XZLength));
        }

        public static float NormalizeAngle(float Angle)
        {
            Angle %= TwoPI;
            if (Angle < 0)
                Angle += TwoPI;
            // A tiny negative angle can round up to exactly 2PI.
            if (Angle >= TwoPI)
                Angle = 0;
            return Angle;
        }

        /// <summary>
        /// Shortest signed turn from B to A, in (-PI, PI]: A - B taken the short way round.
        /// </summary>
        public static float FindMinimumDifference(float A, float B)
        {
            float Difference = NormalizeAngle(A - B);
            if (Difference > FloatMath.PI)
                Difference -= TwoPI;
            return Difference;
        }

        /// <summary>
        /// The horizontal facing of angle Angle, Length long.
        /// </summary>
        public static void GetXZFacingVector(float Angle, float Length, Vector3Class Result)
        {
            Result.SetValue(Length * MathF.Cos(Angle), 0, -Length * MathF.Sin(Angle));
        }

        /// <summary>
        /// Turns the XZ part of Vector onto the XZ path line, keeping its length and the side of
        /// the path it points to, and keeps Y. Result may be Vector.
        /// </summary>
        public static void XZAlignVector(Vector3Class Vector, Vector3Class XZPath, Vector3Class Result)
        {
            float PathLength = MathF.Sqrt(XZPath.X * XZPath.X + XZPath.Z * XZPath.Z);
            float Length = MathF.Sqrt(Vector.X * Vector.X + Vector.Z * Vector.Z);
            if (PathLength == 0)
            {
                Result.SetValue(Vector);
                return;
            }
            float Dot = Vector.X * XZPath.X + Vector.Z * XZPath.Z;
            float Scale = (Dot < 0 ? -Length : Length) / PathLength;
            Result.SetValue(XZPath.X * Scale, Vector.Y, XZPath.Z * Scale);
        }

        /// <summary>
        /// Turns the stick into a unit XZ direction relative to the camera: stick up is the
        /// camera's horizontal forward and stick right its right. A stick shorter than MinFilter
        /// gives the zero vector. With ApplyConstraint and a non-empty XZConstraint (the XZ line
        /// a 2D-locked body moves along), the direction is put onto that line; input across it
        /// gives the zero vector.
        /// </summary>
        public static void GetGoalDirection(Vector3Class CameraDirection, Vector2Class AnalogStick, Vector3Class XZConstraint,
            float MinFilter, Vector3Class Result, bool ApplyConstraint = true)
        {
            float StickLength = Vector2Class.Length(AnalogStick);
            if (StickLength == 0 || StickLength < MinFilter)
            {
                Result.SetValue(0, 0, 0);
                return;
            }

            float ForwardX = CameraDirection.X;
            float ForwardZ = CameraDirection.Z;
            float ForwardLength = MathF.Sqrt(ForwardX * ForwardX + ForwardZ * ForwardZ);
            if (ForwardLength == 0)
            {
                // A camera looking straight up or down has no heading; XNA's forward is used.
                ForwardX = 0;
                ForwardZ = -1;
                ForwardLength = 1;
            }
            ForwardX /= ForwardLength;
            ForwardZ /= ForwardLength;

            // Right is forward x up: (-ForwardZ, 0, ForwardX).
            float X = AnalogStick.Y * ForwardX - AnalogStick.X * ForwardZ;
            float Z = AnalogStick.Y * ForwardZ + AnalogStick.X * ForwardX;

            if (ApplyConstraint && !XZConstraint.IsEmpty())
            {
                float ConstraintLengthSq = XZConstraint.X * XZConstraint.X + XZConstraint.Z * XZConstraint.Z;
                if (ConstraintLengthSq > 0)
                {
                    float Along = (X * XZConstraint.X + Z * XZConstraint.Z) / ConstraintLengthSq;
                    X = Along * XZConstraint.X;
                    Z = Along * XZConstraint.Z;
                }
            }

            float Length = MathF.Sqrt(X * X + Z * Z);
            if (Length < 1e-6f)
            {
                Result.SetValue(0, 0, 0);
                return;
            }
            Result.SetValue(X / Length, 0, Z / Length);
        }
    }
}
