/*
 * Wraps an XNA Vector3 struct in a mutable reference type whose instances come from the static
 * Create overloads or Clone. Calculations come in two forms. Static methods take the inputs and a
 * caller-supplied Result and write into Result's field through XNA's ref/out overloads. SetAs_
 * instance methods call those statics with this as the Result. Lengths, distances and dot products
 * come back through out parameters. Beyond the XNA operations, the class adds ground-plane (XZ)
 * lengths and distances that ignore Y, and matrix transforms that divide by the homogeneous w
 * term.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Base3DWrappers
{
    public class Vector3Class
    {
        //Fields
        public Vector3 BaseVector;

        //Constructors
        private Vector3Class() { }

        /// <summary>
        /// Each component goes through its property setter, which writes the wrapped struct.
        /// </summary>
        private static Vector3Class GetVector(float X, float Y, float Z)
        {
            Vector3Class V = new Vector3Class();
            V.X = X;
            V.Y = Y;
            V.Z = Z;
            return V;
        }

        public static Vector3Class Create(float X, float Y, float Z)
        {
            return GetVector(X, Y, Z);
        }

        public static Vector3Class Create(Vector3Class Vector)
        {
            // Copies the components, so the new vector shares no state with the source.
            return GetVector(Vector.BaseVector.X, Vector.BaseVector.Y, Vector.BaseVector.Z);
        }


        public static Vector3Class Create()
        {
            return GetVector(0, 0, 0);
        }



        //Test For Empty
        public bool IsEmpty()
        {
            // Exact comparison with zero, so a tiny nonzero component makes this false.
            return (BaseVector.X == 0) && (BaseVector.Y == 0) && (BaseVector.Z == 0);
        }

        public bool IsValid()
        {
            // Only NaN is tested, so infinities pass.
            return !(float.IsNaN(X) || float.IsNaN(Y) || float.IsNaN(Z));
        }

        //Properties
        public float X
        {
            get { return BaseVector.X; }
            set { BaseVector.X = value; }
        }

        public float Y
        {
            get { return BaseVector.Y; }
            set { BaseVector.Y = value; }
        }

        public float Z
        {
            get { return BaseVector.Z; }
            set { BaseVector.Z = value; }
        }

        /// <summary>
        /// Indexes 0, 1 and 2 map to X, Y and Z; any other index throws.
        /// </summary>
        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return BaseVector.X;
                    case 1: return BaseVector.Y;
                    case 2: return BaseVector.Z;
                    default: throw new Exception("Bad Vector3 index : " + index);
                }
            }

            set
            {
                switch (index)
                {
                    case 0: BaseVector.X = value; break;
                    case 1: BaseVector.Y = value; break;
                    case 2: BaseVector.Z = value; break;
                    default: throw new Exception("Bad Vector3 index : " + index);
                }
            }
        }

        public void Normalize()
        {
            BaseVector.Normalize();
        }


        public static void LengthSq(Vector3Class Vector, out float result)
        {
            result = Vector.BaseVector.LengthSquared();
        }

        public static void DistanceSq(Vector3Class VectorA, Vector3Class VectorB, out float result)
        {
            Vector3.DistanceSquared(ref VectorA.BaseVector, ref VectorB.BaseVector, out result);
        }


        public static void XZLengthSq(Vector3Class Vector, out float result)
        {
            // Drops Y to give the squared length on the ground plane: (3, 7, 4) gives 9 + 16 = 25.
            result = Vector.BaseVector.X * Vector.BaseVector.X + Vector.BaseVector.Z * Vector.BaseVector.Z;
        }

        public static void XZDistanceSq(Vector3Class VectorA, Vector3Class VectorB, out float result)
        {
            // Differences along X and Z only, so Y heights do not affect the distance.
            float VX = VectorA.BaseVector.X - VectorB.BaseVector.X;
            float VZ = VectorA.BaseVector.Z - VectorB.BaseVector.Z;
            result = VX * VX + VZ * VZ;
        }

        private static void Sqrt(ref float val, out float result)
        {
            // val is read before result is written, so callers may pass the same variable for
            // both, as XZLength and XZDistance do.
            result = (float)System.Math.Sqrt(val);
        }

        public static void Length(Vector3Class Vector, out float result)
        {
            result = Vector.BaseVector.Length();
        }

        public static void Distance(Vector3Class VectorA, Vector3Class VectorB, out float result)
        {
            Vector3.Distance(ref VectorA.BaseVector, ref VectorB.BaseVector, out result);
        }


        public static void XZLength(Vector3Class Vector, out float result)
        {
            XZLengthSq(Vector, out result);
            // Squares first, then takes the root in place: (3, 7, 4) gives 25, then 5.
            Sqrt(ref result, out result);
        }

        public static void XZDistance(Vector3Class VectorA, Vector3Class VectorB, out float result)
        {
            XZDistanceSq(VectorA, VectorB, out result);
            Sqrt(ref result, out result);
        }



        //Functions to Alter Value
        public void SetValue(Vector3Class Vector)
        {
            // Reads through the source's properties, so copying from itself leaves the values
            // unchanged.
            BaseVector.X = Vector.X;
            BaseVector.Y = Vector.Y;
            BaseVector.Z = Vector.Z;
        }

        public void SetValue(float X, float Y, float Z)
        {
            BaseVector.X = X;
            BaseVector.Y = Y;
            BaseVector.Z = Z;
        }

        public static void SetValue(Vector3Class Result, Vector3Class Vector)
        {
            Result.X = Vector.X;
            Result.Y = Vector.Y;
            Result.Z = Vector.Z;
        }

        //Vector Math
        public static void Multiply(Vector3Class Vector, ref float val, Vector3Class Result)
        {
            // The float is passed by ref but only read; it scales every component.
            Vector3.Multiply(ref Vector.BaseVector, val, out Result.BaseVector);
        }

        public static void Multiply(Vector3Class VectorA, Vector3Class VectorB, Vector3Class Result)
        {
            // Component-wise product, not a dot or cross product.
            Vector3.Multiply(ref VectorA.BaseVector, ref VectorB.BaseVector, out Result.BaseVector);
        }

        public static void Divide(Vector3Class Vector, ref float val, Vector3Class Result)
        {
            // Every component is divided by val; a val of 0 gives infinities, or NaN for zero
            // components, under float rules.
            Vector3.Divide(ref Vector.BaseVector, val, out Result.BaseVector);
        }

        public static void Add(Vector3Class VectorA, Vector3Class VectorB, Vector3Class Result)
        {
            Vector3.Add(ref VectorA.BaseVector, ref VectorB.BaseVector, out Result.BaseVector);
        }

        public static void Subtract(Vector3Class VectorA, Vector3Class VectorB, Vector3Class Result)
        {
            Vector3.Subtract(ref VectorA.BaseVector, ref VectorB.BaseVector, out Result.BaseVector);
        }

        //-----Setting As
        public void SetAs_Add(Vector3Class VectorA, Vector3Class VectorB)
        {
            Add(VectorA, VectorB, this);
        }

        public void SetAs_Subtract(Vector3Class VectorA, Vector3Class VectorB)
        {
            Subtract(VectorA, VectorB, this);
        }

        public void SetAs_Multiply(Vector3Class Vector, ref float Value)
        {
            Multiply(Vector, ref Value, this);
        }

        public void SetAs_Multiply(Vector3Class VectorA, Vector3Class VectorB)
        {
            Multiply(VectorA, VectorB, this);
        }

        public void SetAs_Divide(Vector3Class Vector, ref float Value)
        {
            Divide(Vector, ref Value, this);
        }

        public void SetAs_Cross(Vector3Class VectorA, Vector3Class VectorB)
        {
            Cross(VectorA, VectorB, this);
        }

        //Get Properties
        public static void Normalize(Vector3Class Vector, Vector3Class Result)
        {
            // Copies first, so Vector keeps its length unless it is also the Result.
            Result.SetValue(Vector);
            Result.Normalize();
        }

        public static void Cross(Vector3Class Vector1, Vector3Class Vector2, Vector3Class Result)
        {
            Vector3.Cross(ref Vector1.BaseVector, ref Vector2.BaseVector, out Result.BaseVector);
        }

        public static void Dot(Vector3Class VectorA, Vector3Class VectorB, out float Result)
        {
            Vector3.Dot(ref VectorA.BaseVector, ref VectorB.BaseVector, out Result);
        }

        //------Operators For Mathj

        public static bool operator ==(Vector3Class VectorA, Vector3Class VectorB)
        {
            //Deal With Nulls

            if (((object)VectorA == null) || ((object)VectorB == null))
            {
                // Casting to object compares references without calling this operator again; two
                // nulls are equal, exactly one null is not.
                if ((object)VectorA == null && (object)VectorB == null) return true;

                return false;
            }

            // With both present, the vectors are equal only when all three floats match exactly,
            // with no tolerance.
            return (VectorA.BaseVector == VectorB.BaseVector);
        }

        public static bool operator !=(Vector3Class VectorA, Vector3Class VectorB)
        {
            //Deal With Nulls

            if (((object)VectorA == null) || ((object)VectorB == null))
            {
                if ((object)VectorA == null && (object)VectorB == null) return false;

                return true;
            }

            return !(VectorA.BaseVector == VectorB.BaseVector);
        }

        //Matrix Calculations


        public static void TransformCoordinate(Vector3Class Vector, MatrixClass Matrix, Vector3Class Result)
        {
            // Computes the w a point with w = 1 would get, using the fourth column (M14, M24, M34,
            // M44) in XNA's row-vector layout.
            float NormZ = ((Matrix.M14 * Vector.X) + (Matrix.M24 * Vector.Y) + (Matrix.M34 * Vector.Z) + (Matrix.M44 * 1));

            // Applies rotation, scale and translation to x, y and z but does not produce w, which
            // is why w is computed above.
            Vector3.Transform(ref Vector.BaseVector, ref Matrix.BaseMatrix, out Result.BaseVector);
 
            // Perspective divide, skipped when w is exactly 1, as with affine matrices. For
            // example, a result of (2, 4, 6) with w = 2 becomes (1, 2, 3). A w of 0 gives
            // infinities or NaN.
            if (NormZ != 1.0f)
            {
                Result.BaseVector.X /= NormZ;
                Result.BaseVector.Y /= NormZ;
                Result.BaseVector.Z /= NormZ;
            }
        }

        public static void TransformNormal(Vector3Class Vector, MatrixClass Matrix, Vector3Class Result)
        {
            // Computes the same w as TransformCoordinate, including M44, even though the normal
            // transform below ignores translation.
            float NormZ = ((Matrix.M14 * Vector.X) + (Matrix.M24 * Vector.Y) + (Matrix.M34 * Vector.Z) + (Matrix.M44 * 1));

            // Uses only the upper 3x3 part of the matrix, so translation does not move the
            // direction.
            Vector3.TransformNormal(ref Vector.BaseVector, ref Matrix.BaseMatrix, out Result.BaseVector);

            if (NormZ != 1.0f)
            {
                Result.BaseVector.X /= NormZ;
                Result.BaseVector.Y /= NormZ;
                Result.BaseVector.Z /= NormZ;
            }

        }



        public void TransformCoordinate(MatrixClass Matrix)
        {
            // Input and Result are the same object; this still works because w is computed from
            // the original components before Vector3.Transform overwrites them.
            TransformCoordinate(this, Matrix, this);
        }

        public void TransformNormal(MatrixClass Matrix)
        {
            TransformNormal(this, Matrix, this);
        }


        public override string ToString()
        {
            return string.Format("({0}, {1}, {2})", this.X, this.Y, this.Z);
        }

        public void Negate()
        {
            BaseVector.X = -BaseVector.X;
            BaseVector.Y = -BaseVector.Y;
            BaseVector.Z = -BaseVector.Z;
        }

        public Vector3Class Clone()
        {
            // Returns a new instance holding copies of the values.
            return Create(this.X, this.Y, this.Z);
        }

        public void SetAs_TransformCoordinate(Vector3Class Vector, MatrixClass Matrix)
        {
            TransformCoordinate(Vector, Matrix, this);
        }

        public void SetAs_TransformNormal(Vector3Class Vector, MatrixClass Matrix)
        {
            TransformNormal(Vector, Matrix, this);
        }

        public void Scale(float Val)
        {
            // Multiplies in place, passing this as both the input and the Result.
            Multiply(this, ref Val, this);
        }


        public static void Max(Vector3Class VectorA, Vector3Class VectorB, Vector3Class Result)
        {
            Vector3.Max(ref VectorA.BaseVector, ref VectorB.BaseVector, out Result.BaseVector);
        }

        public static void Min(Vector3Class VectorA, Vector3Class VectorB, Vector3Class Result)
        {
            Vector3.Min(ref VectorA.BaseVector, ref VectorB.BaseVector, out Result.BaseVector);
        }

        public static void Lerp(Vector3Class VectorA, Vector3Class VectorB, float val, Vector3Class Result)
        {
            Vector3.Lerp(ref VectorA.BaseVector, ref VectorB.BaseVector, val, out Result.BaseVector);
        }

        public static void SmoothStep(Vector3Class VectorA, Vector3Class VectorB, float val, Vector3Class Result)
        {
            Vector3.SmoothStep(ref VectorA.BaseVector, ref VectorB.BaseVector, val, out Result.BaseVector);
        }

        public static void Clamp(Vector3Class Vector, Vector3Class Min, Vector3Class Max, Vector3Class Result)
        {
            Vector3.Clamp(ref Vector.BaseVector, ref Min.BaseVector, ref Max.BaseVector, out Result.BaseVector);
        }

        public void SetAs_Max(Vector3Class VectorA, Vector3Class VectorB)
        {
            Max(VectorA, VectorB, this);
        }

        public void SetAs_Min(Vector3Class VectorA, Vector3Class VectorB)
        {
            Min(VectorA, VectorB, this);
        }

        public void SetAs_Lerp(Vector3Class VectorA, Vector3Class VectorB, float val)
        {
            Lerp(VectorA, VectorB, val, this);
        }

        public void SetAs_SmoothStep(Vector3Class VectorA, Vector3Class VectorB, float val)
        {
            SmoothStep(VectorA, VectorB, val, this);
        }

        public void SetAs_Clamp(Vector3Class Vector, Vector3Class Min, Vector3Class Max)
        {
            Clamp(Vector, Min, Max, this);
        }

        public void SetAs_Reflect(Vector3Class Ray, Vector3Class Normal)
        {
            float Dot;
            // Reflects Ray about Normal as Ray - 2(Ray·Normal)Normal, which is a true mirror only
            // for a unit-length Normal. For example, Ray (1, -1, 0) with Normal (0, 1, 0) gives a
            // dot of -1 and a result of (1, 1, 0).
            Vector3Class.Dot(Ray, Normal, out Dot);
            // Dot is taken before any write, and each line reads only its own component, so this
            // may be the same object as Ray or Normal.
            this.X = Ray.X - (2.0f * Dot * (Normal.X));
            this.Y = Ray.Y - (2.0f * Dot * (Normal.Y));
            this.Z = Ray.Z - (2.0f * Dot * (Normal.Z));
        }

        public void SetAs_TransformCoordinate(Vector3Class Vec, QuaternionClass Quat)
        {
            // Rotates Vec by the quaternion; no w divide is involved here.
            Vector3.Transform(ref Vec.BaseVector, ref Quat.BaseQuaternion, out this.BaseVector);
        }
    }
}
