/*
 * Checks the math wrappers against hand-worked results: a quaternion rotation turned into a matrix
 * and composed with a translation, a perspective projection with its divide by w, the element
 * order of the matrix indexer, and the quaternion, vector and colour helpers on edge input such as
 * null, all-zero values and a target that is also the source. Each test builds its values from
 * scratch, so none depends on another.
 */
using System;
using Base3DWrappers;
using Xunit;

namespace ZombieFighter.Tests.Base3DWrappers
{
    public class WrapperMathTests
    {
        /// <summary>
        /// The tolerance absorbs float rounding, such as cos(PI/2) coming out near 1e-8 rather than
        /// exactly 0.
        /// </summary>
        static void AssertNear(float Expected, float Actual)
        {
            Assert.True(Math.Abs(Expected - Actual) < 1e-4f, "expected " + Expected + " got " + Actual);
        }

        [Fact]
        public void PointIsRotatedByQuaternionThenTranslated()
        {
            QuaternionClass Rotation = new QuaternionClass();
            Rotation.SetAs_AxisAngle(Vector3Class.Create(0, 1, 0), (float)Math.PI / 2);
            MatrixClass RotationMatrix = MatrixClass.CreateFromIdentity();
            Rotation.GetRotationMatrix(RotationMatrix);
            MatrixClass Translation = MatrixClass.CreateFromIdentity();
            Translation.SetAs_Translation(0, 0, 5);
            MatrixClass World = MatrixClass.CreateFromZero();
            // The expected point shows the first matrix acts first: translating first would give
            // (1,0,5), which the quarter turn takes to (5,0,-1), not (0,0,4).
            MatrixClass.Multiply(RotationMatrix, Translation, World);

            // A quarter turn about +Y takes +X to -Z, then the translation moves it 5 along +Z.
            Vector3Class Point = Vector3Class.Create(1, 0, 0);
            Point.TransformCoordinate(World);

            AssertNear(0, Point.X);
            AssertNear(0, Point.Y);
            AssertNear(4, Point.Z);
        }

        [Fact]
        public void TransformCoordinateDividesByProjectiveW()
        {
            MatrixClass Projection = MatrixClass.CreateFromIdentity();
            // With a 90 degree field of view and aspect 1, the view's half-height at depth 1 is
            // tan(45°) = 1, so (1,1,-1) is the top-right corner of the near plane; it maps to x =
            // 1, y = 1 and depth 0, and a point on the far plane maps to depth 1.
            Projection.SetAs_PerspectiveFov((float)Math.PI / 2, 1, 1, 100);
            Vector3Class OnNearPlane = Vector3Class.Create(1, 1, -1);
            Vector3Class OnFarPlane = Vector3Class.Create(0, 0, -100);

            // Source and destination are the same object, so the transform has to read all three
            // components before it writes any.
            Vector3Class.TransformCoordinate(OnNearPlane, Projection, OnNearPlane);
            Vector3Class.TransformCoordinate(OnFarPlane, Projection, OnFarPlane);

            AssertNear(1, OnNearPlane.X);
            AssertNear(1, OnNearPlane.Y);
            AssertNear(0, OnNearPlane.Z);
            AssertNear(1, OnFarPlane.Z);
        }

        [Fact]
        public void MatrixIndexerRunsDownColumnsAndDiffSumsElements()
        {
            MatrixClass Matrix = MatrixClass.CreateFromZero();
            // The indexer runs down the columns four at a time: index 1 is row 2 of column 1, and
            // index 12 is row 1 of column 4.
            Matrix[1] = 7;
            Matrix[12] = 3;

            Assert.Equal(7, Matrix.M21);
            Assert.Equal(3, Matrix.M14);
            Assert.Equal(7, Matrix[1]);
            // Assert.Throws matches the exact type, so the indexer has to throw a plain Exception
            // for the index past the sixteen elements.
            Assert.Throws<Exception>(() => Matrix[16]);
            // Identity and zero differ only in the four diagonal ones, one each, which gives the
            // sum of 4.
            Assert.Equal(4, MatrixClass.Diff(MatrixClass.CreateFromIdentity(), MatrixClass.CreateFromZero()));
        }

        [Fact]
        public void QuaternionIdentityIsNotEmptyAndSwapYZWorksInPlace()
        {
            QuaternionClass Quat = new QuaternionClass(1, 2, 3, 4);
            // The quaternion is passed as its own source, so the swap only passes if both values
            // are read before either is written.
            Quat.SetAs_SwapYZ(Quat);

            Assert.Equal(4, Quat.Y);
            Assert.Equal(3, Quat.Z);
            // IsEmpty is false for the identity and true for all zeros.
            Assert.False(QuaternionClass.CreateAsIdentity().IsEmpty());
            Assert.True(new QuaternionClass(0, 0, 0, 0).IsEmpty());
        }

        [Fact]
        public void VectorEqualityHandlesNullsAndColorTakesAlphaFirst()
        {
            Vector3Class Missing = null;

            // The == operator has to cope with null on either side without throwing, and two
            // separately created vectors with equal components compare equal, so it compares
            // values rather than references.
            Assert.True(Missing == null);
            Assert.False(Vector3Class.Create(1, 2, 3) == null);
            Assert.True(Vector3Class.Create(1, 2, 3) == Vector3Class.Create(1, 2, 3));

            ColorClass Color = new ColorClass(10, 20, 30, 40);
            Assert.Equal(10, Color.A);
            Assert.Equal(40, Color.B);
            // The three-argument constructor leaves the colour opaque.
            Assert.Equal(255, new ColorClass(1, 2, 3).A);
        }
    }
}
