/*
 * Checks the Rotation angle helpers and MatrixUtilities against values worked out by hand. The
 * cases cover shortest signed angle differences, round trips from heading to vector, direction to
 * matrix and yaw-pitch-roll to matrix and back, SRT decomposition, and how stick input becomes a
 * flat goal direction relative to the camera.
 */
using System;
using Base3DWrappers;
using Utilities;
using Xunit;

namespace ZombieFighter.Tests.Utilities
{
    public class RotationTests
    {
        static void AssertNear(float Expected, float Actual)
        {
            // A tolerance of 1e-4 covers float rounding in the trigonometry and still catches any
            // real angle error.
            Assert.True(Math.Abs(Expected - Actual) < 1e-4f, "expected " + Expected + " got " + Actual);
        }

        [Fact]
        public void FindMinimumDifferenceTakesTheShortestSignedWay()
        {
            float TwoPI = 2 * FloatMath.PI;
            // 0.1 minus (2π − 0.1) is 0.2 − 2π; wrapping it gives the short way, +0.2.
            AssertNear(0.2f, Rotation.FindMinimumDifference(0.1f, TwoPI - 0.1f));
            AssertNear(-0.2f, Rotation.FindMinimumDifference(TwoPI - 0.1f, 0.1f));
            AssertNear(FloatMath.PI / 2, Rotation.FindMinimumDifference(FloatMath.PI / 2, 0));
            // 3 − (−3) = 6 is longer than π, so the result wraps to 6 − 2π, about −0.283.
            AssertNear(6 - TwoPI, Rotation.FindMinimumDifference(3, -3));
            // −0.5 − 4π wraps by two full turns to 2π − 0.5.
            AssertNear(TwoPI - 0.5f, Rotation.NormalizeAngle(-0.5f - 2 * TwoPI));
        }

        [Fact]
        public void HeadingsAndRotationsGiveBackTheirDirection()
        {
            Vector3Class Facing = Vector3Class.Create();
            Rotation.GetXZFacingVector(2.5f, 3, Facing);
            AssertNear(2.5f, Rotation.Horizantal_Rotation(Facing));
            // The facing vector lies in the XZ plane, so its vertical rotation is zero.
            AssertNear(0, Rotation.Vertical_Rotation(Facing, Vector3Class.Create()));

            // The turn states slerp between GetRotationMatrix results and read the facing back.
            Vector3Class Direction = Vector3Class.Create(-1, -1, 2);
            MatrixClass Vertical = MatrixClass.Create(), Full = MatrixClass.Create();
            Rotation.GetRotationMatrix(Direction, Vector3Class.Create(), Vertical, Full);
            Vector3Class Back = Vector3Class.Create();
            Rotation.GetDirectionVector(Full, Back);
            // Back comes out unit-length, so the direction is normalized before the two are
            // compared.
            Direction.Normalize();
            AssertNear(Direction.X, Back.X);
            AssertNear(Direction.Y, Back.Y);
            AssertNear(Direction.Z, Back.Z);
        }

        [Fact]
        public void YawPitchRollAndScaleDecomposeBackToTheirParts()
        {
            Vector3Class Angles = Vector3Class.Create(0.4f, -2.1f, 1.3f);
            MatrixClass Matrix = MatrixClass.Create();
            Rotation.GetYawPitchRollMatrix(Angles, Matrix);
            Vector3Class Decomposed = Vector3Class.Create();
            // The angles are read back in the same X, Y, Z slots they went in.
            Rotation.DecomposeYawPitchRoll(Matrix, Decomposed);
            AssertNear(0.4f, Decomposed.X);
            AssertNear(-2.1f, Decomposed.Y);
            AssertNear(1.3f, Decomposed.Z);

            MatrixClass Scale = MatrixClass.CreateAsScaling(2, 3, 4);
            MatrixClass Translation = MatrixClass.Create();
            Translation.SetAs_Translation(5, 6, 7);
            MatrixClass SRT = MatrixClass.Create();
            // Scale comes first, then rotation, then translation, which is the order
            // DecomposeSRTMatrix is expected to undo.
            SRT.SetAs_Multiply(Scale, Matrix, Translation);
            Vector3Class S = Vector3Class.Create(), R = Vector3Class.Create(), T = Vector3Class.Create();
            MatrixUtilities.DecomposeSRTMatrix(new GlobalTempValues(), SRT, S, R, T);
            // Scale gets a looser summed tolerance because it is pulled out of rotated matrix
            // rows.
            Assert.True(Math.Abs(S.X - 2) + Math.Abs(S.Y - 3) + Math.Abs(S.Z - 4) < 1e-3f, S.ToString());
            AssertNear(0.4f, R.X);
            AssertNear(-2.1f, R.Y);
            AssertNear(1.3f, R.Z);
            Assert.True(T == Vector3Class.Create(5, 6, 7));
        }

        [Fact]
        public void GoalDirectionFollowsTheCameraFilterAndConstraint()
        {
            Vector3Class Camera = Vector3Class.Create(1, -0.5f, 0);
            Vector3Class Free = Vector3Class.Create();
            Vector3Class Goal = Vector3Class.Create();

            // The stick magnitude 0.1 is below the 0.2 threshold, so the goal comes back empty.
            Rotation.GetGoalDirection(Camera, new Vector2Class(0, 0.1f), Free, 0.2f, Goal);
            Assert.True(Goal.IsEmpty());

            // Stick up is the camera's flat forward, stick right its right, as unit vectors.
            Rotation.GetGoalDirection(Camera, new Vector2Class(0, 0.5f), Free, 0.2f, Goal, false);
            // The camera's (1, −0.5, 0) loses its Y component and becomes the unit vector (1, 0,
            // 0).
            Assert.True(Goal == Vector3Class.Create(1, 0, 0));
            Rotation.GetGoalDirection(Camera, new Vector2Class(0.5f, 0), Free, 0.2f, Goal, false);
            Assert.True(Goal == Vector3Class.Create(0, 0, 1));

            // A body locked to the Z line only moves along it.
            Vector3Class ZLine = Vector3Class.Create(0, 0, 1);
            Rotation.GetGoalDirection(Camera, new Vector2Class(-0.6f, 0.6f), ZLine, 0.2f, Goal);
            // The stick gives both forward and sideways parts, but only the Z part survives the
            // lock, and it is normalized to −1.
            Assert.True(Goal == Vector3Class.Create(0, 0, -1));
            Rotation.GetGoalDirection(Camera, new Vector2Class(0, 1), ZLine, 0.2f, Goal);
            // Straight up is pure X forward, which has no Z component, so nothing is left along
            // the lock.
            Assert.True(Goal.IsEmpty());
        }
    }
}
