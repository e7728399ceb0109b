/*
 * Wraps an XNA Matrix struct in a reference type so several holders can share and change one
 * matrix in place. Instances come only from the static Create factories. Almost every other
 * operation writes its result straight into the BaseMatrix field of a caller-supplied MatrixClass.
 * The static Add, Multiply, Invert and similar methods take an explicit Result, while each SetAs_
 * method passes this as that Result and so overwrites the whole current value. Element access goes
 * through the M11–M44 properties or an integer indexer that walks the matrix column by column, and
 * getAxisVector and SetComponents build on that indexer.
 */
using System;
using Microsoft.Xna.Framework;

namespace Base3DWrappers
{
    public class MatrixClass
    {
        /// <summary>
        /// The wrapped value; because it is a field and not a property, the ref and out calls into
        /// XNA read and write it directly rather than a temporary copy.
        /// </summary>
        public Matrix BaseMatrix;

        /// <summary>
        /// Private so that instances are made only through the Create methods; a new instance
        /// starts with BaseMatrix all zeros, the default for the struct.
        /// </summary>
        private MatrixClass() {}

        #region Create

        /// <summary>
        /// Returns an all-zero matrix, the same contents CreateFromZero gives.
        /// </summary>
        public static MatrixClass Create()
        {
            return new MatrixClass();
        }

        /// <summary>
        /// Copies the sixteen elements of the argument, so later changes to either object do not
        /// affect the other; a null argument throws when SetValue reads it.
        /// </summary>
        public static MatrixClass Create(MatrixClass Matrix)
        {
            MatrixClass m = new MatrixClass();
            m.SetValue(Matrix);
            return m;
        }

        /// <summary>
        /// The struct is copied by value into the new wrapper, so the caller's Matrix variable and
        /// this instance change independently afterwards.
        /// </summary>
        public static MatrixClass Create(Matrix Matrix)
        {
            MatrixClass m = new MatrixClass();
            m.BaseMatrix = Matrix;
            return m;
        }

        public static MatrixClass CreateFromIdentity()
        {
            MatrixClass m = new MatrixClass();
            m.SetAs_Identity();
            return m;
        }

        public static MatrixClass CreateFromZero()
        {
            MatrixClass m = new MatrixClass();
            m.SetAs_Empty();
            return m;
        }

        public static MatrixClass CreateAsScaling(float X, float Y, float Z)
        {
            MatrixClass m = new MatrixClass();
            m.SetAs_Scaling(X, Y, Z);
            return m;
        }

        #endregion

        #region Accessor Properties

        /// <summary>
        /// Each of the sixteen properties reads or writes one element of BaseMatrix in place; Mrc
        /// is row r, column c, and row 4 (M41–M43) holds the translation in the layout used here.
        /// </summary>
        public float M11
        {
            get { return BaseMatrix.M11; }
            set { BaseMatrix.M11 = value; }
        }

        public float M12
        {
            get { return BaseMatrix.M12; }
            set { BaseMatrix.M12 = value; }
        }

        public float M13
        {
            get { return BaseMatrix.M13; }
            set { BaseMatrix.M13 = value; }
        }

        public float M14
        {
            get { return BaseMatrix.M14; }
            set { BaseMatrix.M14 = value; }
        }

        public float M21
        {
            get { return BaseMatrix.M21; }
            set { BaseMatrix.M21 = value; }
        }

        public float M22
        {
            get { return BaseMatrix.M22; }
            set { BaseMatrix.M22 = value; }
        }

        public float M23
        {
            get { return BaseMatrix.M23; }
            set { BaseMatrix.M23 = value; }
        }

        public float M24
        {
            get { return BaseMatrix.M24; }
            set { BaseMatrix.M24 = value; }
        }

        public float M31
        {
            get { return BaseMatrix.M31; }
            set { BaseMatrix.M31 = value; }
        }

        public float M32
        {
            get { return BaseMatrix.M32; }
            set { BaseMatrix.M32 = value; }
        }

        public float M33
        {
            get { return BaseMatrix.M33; }
            set { BaseMatrix.M33 = value; }
        }

        public float M34
        {
            get { return BaseMatrix.M34; }
            set { BaseMatrix.M34 = value; }
        }

        public float M41
        {
            get { return BaseMatrix.M41; }
            set { BaseMatrix.M41 = value; }
        }

        public float M42
        {
            get { return BaseMatrix.M42; }
            set { BaseMatrix.M42 = value; }
        }

        public float M43
        {
            get { return BaseMatrix.M43; }
            set { BaseMatrix.M43 = value; }
        }

        public float M44
        {
            get { return BaseMatrix.M44; }
            set { BaseMatrix.M44 = value; }
        }

        /// <summary>
        /// Maps the index to elements column by column: index = 4 × (column − 1) + (row − 1), so
        /// 0–3 are M11, M21, M31, M41 and, for example, 7 is M42 and 12 is M14. Any index outside
        /// 0–15, including negatives, throws a plain Exception.
        /// </summary>
        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return this.M11;
                    case 1: return this.M21;
                    case 2: return this.M31;
                    case 3: return this.M41;
                    case 4: return this.M12;
                    case 5: return this.M22;
                    case 6: return this.M32;
                    case 7: return this.M42;
                    case 8: return this.M13;
                    case 9: return this.M23;
                    case 10: return this.M33;
                    case 11: return this.M43;
                    case 12: return this.M14;
                    case 13: return this.M24;
                    case 14: return this.M34;
                    case 15: return this.M44;
                    default: throw new Exception();
                }
            }
            // Uses the same column-by-column order as the getter, so writing this[i] = this[i]
            // leaves every element unchanged; out-of-range indices throw here too.
            set
            {
                switch (index)
                {
                    case 0: M11 = value; break;
                    case 1: M21 = value; break;
                    case 2: M31 = value; break;
                    case 3: M41 = value; break;
                    case 4: M12 = value; break;
                    case 5: M22 = value; break;
                    case 6: M32 = value; break;
                    case 7: M42 = value; break;
                    case 8: M13 = value; break;
                    case 9: M23 = value; break;
                    case 10: M33 = value; break;
                    case 11: M43 = value; break;
                    case 12: M14 = value; break;
                    case 13: M24 = value; break;
                    case 14: M34 = value; break;
                    case 15: M44 = value; break;
                    default: throw new Exception();
                }
            }
        }

        #endregion

        #region Diff

        /// <summary>
        /// Sums the absolute differences of all sixteen element pairs, giving 0 for equal matrices;
        /// for example identity against identity with M41 = 3 and M42 = -1 gives 4. A NaN in either
        /// matrix makes the result NaN, and a null argument throws.
        /// </summary>
        public static float Diff(MatrixClass m1, MatrixClass m2)
        {
            float diff = Math.Abs(m1.M11 - m2.M11);
            diff += Math.Abs(m1.M12 - m2.M12);
            diff += Math.Abs(m1.M13 - m2.M13);
            diff += Math.Abs(m1.M14 - m2.M14);
            diff += Math.Abs(m1.M21 - m2.M21);
            diff += Math.Abs(m1.M22 - m2.M22);
            diff += Math.Abs(m1.M23 - m2.M23);
            diff += Math.Abs(m1.M24 - m2.M24);
            diff += Math.Abs(m1.M31 - m2.M31);
            diff += Math.Abs(m1.M32 - m2.M32);
            diff += Math.Abs(m1.M33 - m2.M33);
            diff += Math.Abs(m1.M34 - m2.M34);
            diff += Math.Abs(m1.M41 - m2.M41);
            diff += Math.Abs(m1.M42 - m2.M42);
            diff += Math.Abs(m1.M43 - m2.M43);
            diff += Math.Abs(m1.M44 - m2.M44);
            return diff;
        }
        #endregion

        #region TranslationOnly

        /// <summary>
        /// Clears only the translation entries M41–M43; rotation, scale and M44 stay as they were.
        /// </summary>
        public void RemoveTranslation()
        {
            BaseMatrix.M41 = 0;
            BaseMatrix.M42 = 0;
            BaseMatrix.M43 = 0;
        }

        /// <summary>
        /// Keeps the translation but replaces everything else with identity, so a matrix with
        /// translation (5, 0, 2) and any rotation becomes a pure translation by (5, 0, 2).
        /// </summary>
        public void TranslationOnly()
        {
            // The translation has to be saved first because SetAs_Identity zeroes M41–M43.
            float tx = BaseMatrix.M41;
            float ty = BaseMatrix.M42;
            float tz = BaseMatrix.M43;

            SetAs_Identity();
            BaseMatrix.M41 = tx;
            BaseMatrix.M42 = ty;
            BaseMatrix.M43 = tz;
        }

        #endregion

        #region SetAs

        /// <summary>
        /// Each SetAs_ builder writes its result through out into BaseMatrix, replacing all sixteen
        /// elements rather than combining with the current value; angles are in radians.
        /// </summary>
        public void SetAs_RotationX(float radians)
        {
            Matrix.CreateRotationX(radians, out BaseMatrix);
        }

        public void SetAs_RotationY(float radians)
        {
            Matrix.CreateRotationY(radians, out BaseMatrix);
        }

        public void SetAs_RotationZ(float radians)
        {
            Matrix.CreateRotationZ(radians, out BaseMatrix);
        }

        /// <summary>
        /// The vector's components are read as Y = yaw, X = pitch, Z = roll, not in X, Y, Z order.
        /// </summary>
        public void SetAs_RotationYawPitchRoll(Vector3Class Rotation)
        {
            SetAs_RotationYawPitchRoll(Rotation.Y, Rotation.X, Rotation.Z);
        }

        public void SetAs_RotationYawPitchRoll(float yaw, float pitch, float roll)
        {
            Matrix.CreateFromYawPitchRoll(yaw, pitch, roll, out BaseMatrix);
        }

        public void SetAs_RotationAxis(Vector3Class Axis, float radians)
        {
            Matrix.CreateFromAxisAngle(ref Axis.BaseVector, radians, out BaseMatrix);
        }

        public void SetAs_Translation(Vector3Class Translation)
        {
            Matrix.CreateTranslation(ref Translation.BaseVector, out BaseMatrix);
        }

        public void SetAs_Translation(float X, float Y, float Z)
        {
            Matrix.CreateTranslation(X, Y, Z, out BaseMatrix);
        }

        public void SetAs_Scaling(Vector3Class Scaling)
        {
            Matrix.CreateScale(ref Scaling.BaseVector, out BaseMatrix);
        }

        public void SetAs_Scaling(float X, float Y, float Z)
        {
            Matrix.CreateScale(X, Y, Z, out BaseMatrix);
        }

        /// <summary>
        /// Uniform scaling with the same factor on all three axes; for example 2 gives M11 = M22 =
        /// M33 = 2 and M44 = 1.
        /// </summary>
        public void SetAs_Scaling(float Scaling)
        {
            Matrix.CreateScale(Scaling, Scaling, Scaling, out BaseMatrix);
        }

        /// <summary>
        /// Copies element by element into this instance's own BaseMatrix, so no reference to the
        /// source is kept; passing this as the argument leaves the value unchanged.
        /// </summary>
        public void SetValue(MatrixClass Matrix)
        {
            this.BaseMatrix.M11 = Matrix.BaseMatrix.M11;
            this.BaseMatrix.M12 = Matrix.BaseMatrix.M12;
            this.BaseMatrix.M13 = Matrix.BaseMatrix.M13;
            this.BaseMatrix.M14 = Matrix.BaseMatrix.M14;

            this.BaseMatrix.M21 = Matrix.BaseMatrix.M21;
            this.BaseMatrix.M22 = Matrix.BaseMatrix.M22;
            this.BaseMatrix.M23 = Matrix.BaseMatrix.M23;
            this.BaseMatrix.M24 = Matrix.BaseMatrix.M24;

            this.BaseMatrix.M31 = Matrix.BaseMatrix.M31;
            this.BaseMatrix.M32 = Matrix.BaseMatrix.M32;
            this.BaseMatrix.M33 = Matrix.BaseMatrix.M33;
            this.BaseMatrix.M34 = Matrix.BaseMatrix.M34;

            this.BaseMatrix.M41 = Matrix.BaseMatrix.M41;
            this.BaseMatrix.M42 = Matrix.BaseMatrix.M42;
            this.BaseMatrix.M43 = Matrix.BaseMatrix.M43;
            this.BaseMatrix.M44 = Matrix.BaseMatrix.M44;
        }

        /// <summary>
        /// Builds a view matrix from an eye position, a point to look at and an up direction.
        /// </summary>
        public void SetAs_LookAt(Vector3Class Position, Vector3Class Target, Vector3Class UpVector)
        {
            Matrix.CreateLookAt(ref Position.BaseVector, ref Target.BaseVector, ref UpVector.BaseVector, out BaseMatrix);
        }

        /// <summary>
        /// Builds a perspective projection; FieldOfView is the vertical angle in radians.
        /// </summary>
        public void SetAs_PerspectiveFov(float FieldOfView, float AspectRatio, float Z_NearPlane, float Z_FarPlane)
        {
            Matrix.CreatePerspectiveFieldOfView(FieldOfView, AspectRatio, Z_NearPlane, Z_FarPlane, out BaseMatrix);
        }

        public void SetAs_OrthographicOffCenter(float left, float right, float bottom, float top, float Z_NearPlane, float Z_FarPlane)
        {
            Matrix.CreateOrthographicOffCenter(left, right, bottom, top, Z_NearPlane, Z_FarPlane, out BaseMatrix);
        }

        /// <summary>
        /// Transposes in place, with the same field as both input and output.
        /// </summary>
        public void Transpose()
        {
            Matrix.Transpose(ref BaseMatrix, out BaseMatrix);
        }

        /// <summary>
        /// Writes the inverse of Matrix into Result; the instance Invert and SetAs_Inverse pass the
        /// same object as both arguments when needed.
        /// </summary>
        public static void Invert(MatrixClass Matrix, MatrixClass Result)
        {
            Microsoft.Xna.Framework.Matrix.Invert(ref Matrix.BaseMatrix, out Result.BaseMatrix);
        }

        public void Invert()
        {
            MatrixClass.Invert(this, this);
        }

        /// <summary>
        /// The casts to object make the null checks reference comparisons; without them the test
        /// would call this operator again and recurse. Two nulls are equal, one null is not,
        /// otherwise all sixteen elements must match exactly.
        /// </summary>
        public static bool operator ==(MatrixClass value1, MatrixClass value2)
        {
            if ((object)value1 == null || (object)value2 == null)
            {
                if ((object)value1 == null && (object)value2 == null) // both are null
                    return true;
                else
                    return false;
            } return value1.BaseMatrix == value2.BaseMatrix;
        }

        /// <summary>
        /// Mirror of ==: true when exactly one side is null or any element differs.
        /// </summary>
        public static bool operator !=(MatrixClass value1, MatrixClass value2)
        {
            if ((object)value1 == null || (object)value2 == null)
            {
                if ((object)value1 == null && (object)value2 == null) // both are null
                    return false;
                else
                    return true;
            } return value1.BaseMatrix != value2.BaseMatrix;
        }

        /// <summary>
        /// Checks to see if the matrix a valid matrix
        /// </summary>
        public bool IsValid()
        {
            // Only NaN is rejected; infinities, such as those from dividing by zero in Divide or
            // GetTranslation, still count as valid.
            return (!float.IsNaN(M11) && !float.IsNaN(M12) && !float.IsNaN(M13) && !float.IsNaN(M14) &&
                !float.IsNaN(M21) && !float.IsNaN(M22) && !float.IsNaN(M23) && !float.IsNaN(M24) &&
                !float.IsNaN(M31) && !float.IsNaN(M32) && !float.IsNaN(M33) && !float.IsNaN(M34) &&
                !float.IsNaN(M41) && !float.IsNaN(M42) && !float.IsNaN(M43) && !float.IsNaN(M44));
        }

        /// <summary>
        /// Result receives MatrixA × MatrixB; in the row-vector layout used here, a point
        /// transformed by the result gets A's transform first, then B's.
        /// </summary>
        public static void Multiply(MatrixClass MatrixA, MatrixClass MatrixB, MatrixClass Result)
        {
            Matrix.Multiply(ref MatrixA.BaseMatrix, ref MatrixB.BaseMatrix, out Result.BaseMatrix);
        }

        /// <summary>
        /// Builds A × B in a local temp first, so Result is written only once, at the end, with (A
        /// × B) × C.
        /// </summary>
        public static void Multiply(MatrixClass MatrixA, MatrixClass MatrixB, MatrixClass MatrixC, MatrixClass Result)
        {
            Matrix temp;
            Matrix.Multiply(ref MatrixA.BaseMatrix, ref MatrixB.BaseMatrix, out temp);
            Matrix.Multiply(ref temp, ref MatrixC.BaseMatrix, out Result.BaseMatrix);
        }

        /// <summary>
        /// Same chain extended to four factors: temp becomes A × B, then A × B × C, and only the
        /// last product goes into Result.
        /// </summary>
        public static void Multiply(MatrixClass MatrixA, MatrixClass MatrixB, MatrixClass MatrixC, MatrixClass MatrixD, MatrixClass Result)
        {
            Matrix temp;
            Matrix.Multiply(ref MatrixA.BaseMatrix, ref MatrixB.BaseMatrix, out temp);
            Matrix.Multiply(ref temp, ref MatrixC.BaseMatrix, out temp);
            Matrix.Multiply(ref temp, ref MatrixD.BaseMatrix, out Result.BaseMatrix);
        }

        /// <summary>
        /// Divides the translation row by M44 to undo a homogeneous scale; for example M41 = 6 with
        /// M44 = 2 gives X = 3, and an M44 of 0 yields infinities or NaN under float division.
        /// </summary>
        public void GetTranslation(Vector3Class Result)
        {
            Result.SetValue(BaseMatrix.M41 / BaseMatrix.M44, BaseMatrix.M42 / BaseMatrix.M44, BaseMatrix.M43 / BaseMatrix.M44);
        }

        #region IsIdentity, IsZero
        /// <summary>
        /// Uses exact equality, so a matrix that is identity only up to rounding, such as M11 =
        /// 0.9999999, is not reported as identity; checking stops at the first element that
        /// differs.
        /// </summary>
        public bool IsIdentity
        {
            get
            {
                if (BaseMatrix.M11 != 1) // N == 0
                    return false;
                if (BaseMatrix.M12 != 0) // N == 4
                    return false;
                if (BaseMatrix.M13 != 0) // N == 8
                    return false;
                if (BaseMatrix.M14 != 0) // N == 12
                    return false;
                if (BaseMatrix.M21 != 0) // N == 1
                    return false;
                if (BaseMatrix.M22 != 1) // N == 5
                    return false;
                if (BaseMatrix.M23 != 0) // N == 9
                    return false;
                if (BaseMatrix.M24 != 0) // N == 13
                    return false;
                if (BaseMatrix.M31 != 0) // N == 2
                    return false;
                if (BaseMatrix.M32 != 0) // N == 6
                    return false;
                if (BaseMatrix.M33 != 1) // N == 10
                    return false;
                if (BaseMatrix.M34 != 0) // N == 14
                    return false;
                if (BaseMatrix.M41 != 0) // N == 3
                    return false;
                if (BaseMatrix.M42 != 0) // N == 7
                    return false;
                if (BaseMatrix.M43 != 0) // N == 11
                    return false;
                if (BaseMatrix.M44 != 1) // N == 15
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Exact test that all sixteen elements are 0; -0.0 also passes because it compares equal
        /// to 0.
        /// </summary>
        public bool IsZero
        {
            get
            {
                if (BaseMatrix.M11 != 0) // N == 0
                    return false;
                if (BaseMatrix.M12 != 0) // N == 4
                    return false;
                if (BaseMatrix.M13 != 0) // N == 8
                    return false;
                if (BaseMatrix.M14 != 0) // N == 12
                    return false;
                if (BaseMatrix.M21 != 0) // N == 1
                    return false;
                if (BaseMatrix.M22 != 0) // N == 5
                    return false;
                if (BaseMatrix.M23 != 0) // N == 9
                    return false;
                if (BaseMatrix.M24 != 0) // N == 13
                    return false;
                if (BaseMatrix.M31 != 0) // N == 2
                    return false;
                if (BaseMatrix.M32 != 0) // N == 6
                    return false;
                if (BaseMatrix.M33 != 0) // N == 10
                    return false;
                if (BaseMatrix.M34 != 0) // N == 14
                    return false;
                if (BaseMatrix.M41 != 0) // N == 3
                    return false;
                if (BaseMatrix.M42 != 0) // N == 7
                    return false;
                if (BaseMatrix.M43 != 0) // N == 11
                    return false;
                if (BaseMatrix.M44 != 0) // N == 15
                    return false;
                return true;
            }
        }
        #endregion

        /// <summary>
        /// Writes every element, so no earlier value survives, including any translation or
        /// perspective terms.
        /// </summary>
        public void SetAs_Identity()
        {
            BaseMatrix.M11 = 1; BaseMatrix.M12 = 0; BaseMatrix.M13 = 0; BaseMatrix.M14 = 0;
            BaseMatrix.M21 = 0; BaseMatrix.M22 = 1; BaseMatrix.M23 = 0; BaseMatrix.M24 = 0;
            BaseMatrix.M31 = 0; BaseMatrix.M32 = 0; BaseMatrix.M33 = 1; BaseMatrix.M34 = 0;
            BaseMatrix.M41 = 0; BaseMatrix.M42 = 0; BaseMatrix.M43 = 0; BaseMatrix.M44 = 1;
        }

        /// <summary>
        /// Sets all sixteen elements to zero, the same state a fresh Create() gives.
        /// </summary>
        public void SetAs_Empty()
        {
            BaseMatrix.M11 = 0; BaseMatrix.M12 = 0; BaseMatrix.M13 = 0; BaseMatrix.M14 = 0;
            BaseMatrix.M21 = 0; BaseMatrix.M22 = 0; BaseMatrix.M23 = 0; BaseMatrix.M24 = 0;
            BaseMatrix.M31 = 0; BaseMatrix.M32 = 0; BaseMatrix.M33 = 0; BaseMatrix.M34 = 0;
            BaseMatrix.M41 = 0; BaseMatrix.M42 = 0; BaseMatrix.M43 = 0; BaseMatrix.M44 = 0;
        }

        /// <summary>
        /// Builds a matrix that mirrors points across the given plane.
        /// </summary>
        public void SetAs_Reflection(PlaneClass ReflectionPlane)
        {
            Matrix.CreateReflection(ref ReflectionPlane.BasePlane, out BaseMatrix);
        }

        /// <summary>
        /// Writes the inverse of the argument into this instance; the argument itself is left
        /// unchanged unless it is this.
        /// </summary>
        public void SetAs_Inverse(MatrixClass Matrix)
        {
            MatrixClass.Invert(Matrix, this);
        }

        /// <summary>
        /// This and the other SetAs_ arithmetic methods forward to the static versions with this as
        /// Result, so the previous value is lost.
        /// </summary>
        public void SetAs_Multiply(MatrixClass MatrixA, MatrixClass MatrixB)
        {
            MatrixClass.Multiply(MatrixA, MatrixB, this);
        }

        public void SetAs_Multiply(MatrixClass MatrixA, MatrixClass MatrixB, MatrixClass MatrixC)
        {
            MatrixClass.Multiply(MatrixA, MatrixB, MatrixC, this);
        }

        public void SetAs_Multiply(MatrixClass MatrixA, MatrixClass MatrixB, MatrixClass MatrixC, MatrixClass MatrixD)
        {
            MatrixClass.Multiply(MatrixA, MatrixB, MatrixC, MatrixD, this);
        }

        private static float Length(float X, float Y, float Z)
        {
            return (float)Math.Sqrt((double)((X * X) + (Y * Y) + (Z * Z)));
        }

        public static void Add(MatrixClass MatrixA, MatrixClass MatrixB, MatrixClass Result)
        {
            Matrix.Add(ref MatrixA.BaseMatrix, ref MatrixB.BaseMatrix, out Result.BaseMatrix);
        }

        public static void Subtract(MatrixClass MatrixA, MatrixClass MatrixB, MatrixClass Result)
        {
            Matrix.Subtract(ref MatrixA.BaseMatrix, ref MatrixB.BaseMatrix, out Result.BaseMatrix);
        }

        /// <summary>
        /// Scales each element by val; Divide below divides each element instead, so a val of 0
        /// there gives infinities or NaN.
        /// </summary>
        public static void Multiply(MatrixClass Matrix, float val, MatrixClass Result)
        {
            Microsoft.Xna.Framework.Matrix.Multiply(ref Matrix.BaseMatrix, val, out Result.BaseMatrix);
        }

        public static void Divide(MatrixClass Matrix, float val, MatrixClass Result)
        {
            Microsoft.Xna.Framework.Matrix.Divide(ref Matrix.BaseMatrix, val, out Result.BaseMatrix);
        }

        /// <summary>
        /// Element-wise linear blend: val = 0 gives A, 1 gives B, and 0.5 with M11 values 1 and 3
        /// gives 2; values outside 0–1 extrapolate.
        /// </summary>
        public static void Lerp(MatrixClass MatrixA, MatrixClass MatrixB, float val, MatrixClass Result)
        {
            Matrix.Lerp(ref MatrixA.BaseMatrix, ref MatrixB.BaseMatrix, val, out Result.BaseMatrix);
        }

        public void SetAs_Lerp(MatrixClass MatrixA, MatrixClass MatrixB, float val)
        {
            MatrixClass.Lerp(MatrixA, MatrixB, val, this);
        }

        public void SetAs_Add(MatrixClass MatrixA, MatrixClass MatrixB)
        {
            MatrixClass.Add(MatrixA, MatrixB, this);
        }

        public void SetAs_Subtract(MatrixClass MatrixA, MatrixClass MatrixB)
        {
            MatrixClass.Subtract(MatrixA, MatrixB, this);
        }

        public void SetAs_Multiply(MatrixClass Matrix, float val)
        {
            MatrixClass.Multiply(Matrix, val, this);
        }

        public void SetAs_Divide(MatrixClass Matrix, float val)
        {
            MatrixClass.Divide(Matrix, val, this);
        }

        /// <summary>
        /// Reads this[Axis], this[Axis + 4] and this[Axis + 8], which by the indexer's column order
        /// are the first three entries of row Axis + 1; for example 0 gives (M11, M12, M13) and 3
        /// gives the translation (M41, M42, M43). An Axis below 0 or above 7 throws in the indexer.
        /// </summary>
        public void getAxisVector(int Axis, Vector3Class Result)
        {
            Result.SetValue(this[Axis], this[Axis + 4], this[Axis + 8]);
        }

        /// <summary>
        /// Resets to identity, then writes C1, C2 and C3 as the first three entries of rows 1, 2
        /// and 3; the translation row stays zero and M44 stays 1. getAxisVector(0), (1) and (2)
        /// return C1, C2 and C3 again.
        /// </summary>
        public void SetComponents(Vector3Class C1, Vector3Class C2, Vector3Class C3)
        {
            SetAs_Identity();

            this[0] = C1.X;
            this[1] = C2.X;
            this[2] = C3.X;

            this[4] = C1.Y;
            this[5] = C2.Y;
            this[6] = C3.Y;

            this[8] = C1.Z;
            this[9] = C2.Z;
            this[10] = C3.Z;
        }

        /// <summary>
        /// Writes the transpose of the argument into this instance, leaving the argument unchanged
        /// unless it is this.
        /// </summary>
        public void SetAs_Transpose(MatrixClass Matrix)
        {
            Microsoft.Xna.Framework.Matrix.Transpose(ref Matrix.BaseMatrix, out BaseMatrix);
        }

        /// <summary>
        /// Prints the four rows in order, each in parentheses; numbers use the current culture's
        /// formatting.
        /// </summary>
        public override string ToString()
        {            
            const string x = "({0},{1},{2},{3}),({4},{5},{6},{7}),({8},{9},{10},{11}),({12},{13},{14},{15})";
            return String.Format(x, M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44);
        }

        #endregion
    }
}
