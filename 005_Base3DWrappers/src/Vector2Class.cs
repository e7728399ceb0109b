/*
 * A mutable wrapper around an XNA Vector2. Static methods write into a caller-supplied Result, and
 * SetAs_ methods write into this, so vector math reuses existing objects instead of creating new
 * ones. Add, Subtract, Multiply and Divide compute each component from that same component only,
 * so Result may be one of the inputs. Equality compares the two stored floats exactly.
 */
using System;
using System.Linq;

namespace Base3DWrappers
{
    public class Vector2Class
    {
        /// <summary>
        /// A public struct field, so the ref and out calls below write directly into this object's
        /// storage.
        /// </summary>
        public Microsoft.Xna.Framework.Vector2 BaseVector;

        public Vector2Class(float X, float Y)
        {
            BaseVector = new Microsoft.Xna.Framework.Vector2(X, Y);
        }

        /// <summary>
        /// Copies the two floats, so later changes to Clone do not affect this vector.
        /// </summary>
        public Vector2Class(Vector2Class Clone)
        {
            BaseVector = new Microsoft.Xna.Framework.Vector2(Clone.X, Clone.Y);
        }

        public Vector2Class()
        {
            BaseVector = new Microsoft.Xna.Framework.Vector2(0, 0);
        }

        internal Vector2Class(Microsoft.Xna.Framework.Vector2 BaseVector)
        {
            this.BaseVector = BaseVector;
        }

        public float X
        {
            get
            {
                return BaseVector.X;
            }
            set
            {
                BaseVector.X = value;
            }
        }

        public float Y
        {
            get
            {
                return BaseVector.Y;
            }
            set
            {
                BaseVector.Y = value;
            }
        }

        /// <summary>
        /// Two nulls are equal and a single null is not. Otherwise the X and Y floats must match
        /// exactly.
        /// </summary>
        public static bool operator ==(Vector2Class value1, Vector2Class value2)
        {
            if ((object)value1 == null || (object)value2 == null)
            {
                if ((object)value1 == null && (object)value2 == null)
                {
                    return true;
                }
                return false;
            }
            return value1.BaseVector == value2.BaseVector;
        }

        /// <summary>
        /// Always gives the opposite of ==, including for the null cases.
        /// </summary>
        public static bool operator !=(Vector2Class value1, Vector2Class value2)
        {
            if ((object)value1 == null || (object)value2 == null)
            {
                if ((object)value1 == null && (object)value2 == null)
                {
                    return false;
                }
                return true;
            }
            return value1.BaseVector != value2.BaseVector;
        }

        public void SetValue(Vector2Class Vector)
        {
            BaseVector.X = Vector.X;
            BaseVector.Y = Vector.Y;
        }

        public void SetValue(float X, float Y)
        {
            BaseVector.X = X;
            BaseVector.Y = Y;
        }

        /// <summary>
        /// The same copy as the instance SetValue, with the target passed first.
        /// </summary>
        public static void SetValue(Vector2Class Result, Vector2Class Vector)
        {
            Result.X = Vector.X;
            Result.Y = Vector.Y;
        }

        /// <summary>
        /// val is passed by ref but only read. For (2,3) and val 2, Result is (4,6).
        /// </summary>
        public static void Multiply(Vector2Class Vector, ref float val, Vector2Class Result)
        {
            Result.X = Vector.X * val;
            Result.Y = Vector.Y * val;
        }

        /// <summary>
        /// Plain float division, so a val of 0 gives infinities or NaN; for example (1,0) / 0 gives
        /// (+Infinity, NaN).
        /// </summary>
        public static void Divide(Vector2Class Vector, ref float val, Vector2Class Result)
        {
            Result.X = Vector.X / val;
            Result.Y = Vector.Y / val;
        }

        public static void Add(Vector2Class VectorA, Vector2Class VectorB, Vector2Class Result)
        {
            Result.X = VectorA.X + VectorB.X;
            Result.Y = VectorA.Y + VectorB.Y;
        }

        public static void Subtract(Vector2Class VectorA, Vector2Class VectorB, Vector2Class Result)
        {
            Result.X = VectorA.X - VectorB.X;
            Result.Y = VectorA.Y - VectorB.Y;
        }

        public override string ToString()
        {
            return String.Format("({0}, {1})", X, Y);
        }

        /// <summary>
        /// Each SetAs_ method passes this as Result to the matching static method.
        /// </summary>
        public void SetAs_Add(Vector2Class VectorA, Vector2Class VectorB)
        {
            Vector2Class.Add(VectorA, VectorB, this);
        }

        public void SetAs_Subtract(Vector2Class VectorA, Vector2Class VectorB)
        {
            Vector2Class.Subtract(VectorA, VectorB, this);
        }

        public void SetAs_Multiply(Vector2Class VectorA, ref float val)
        {
            Vector2Class.Multiply(VectorA, ref val, this);
        }

        public void SetAs_Divide(Vector2Class VectorA, ref float val)
        {
            Vector2Class.Divide(VectorA, ref val, this);
        }

        /// <summary>
        /// Exact comparison, so even very small non-zero components make the vector non-empty.
        /// </summary>
        public bool IsEmpty()
        {
            return this.X == 0 && this.Y == 0;
        }

        /// <summary>
        /// Euclidean length; for (3,4) it is 5.
        /// </summary>
        public static float Length(Vector2Class Vector)
        {
            return Vector.BaseVector.Length();
        }

        /// <summary>
        /// Writes Value0 + (Value1 - Value0) * val. For (0,0), (10,4) and 0.25 the result is
        /// (2.5,1). Values of val outside 0 to 1 extrapolate past the endpoints.
        /// </summary>
        public void SetAs_Lerp(Vector2Class Value0, Vector2Class Value1, float val)
        {
            Microsoft.Xna.Framework.Vector2.Lerp(ref Value0.BaseVector, ref Value1.BaseVector, val, out this.BaseVector);
        }

        public void SetAs_Max(Vector2Class VectorA, Vector2Class VectorB)
        {
            Vector2Class.Max(VectorA, VectorB, this);
        }

        public void SetAs_Min(Vector2Class VectorA, Vector2Class VectorB)
        {
            Vector2Class.Min(VectorA, VectorB, this);
        }

        /// <summary>
        /// Compares each component separately, so (1,5) and (3,2) give (3,5), a mix of both inputs.
        /// Min works the same way.
        /// </summary>
        public static void Max(Vector2Class VectorA, Vector2Class VectorB, Vector2Class Result)
        {
            Microsoft.Xna.Framework.Vector2.Max(ref VectorA.BaseVector, ref VectorB.BaseVector, out Result.BaseVector);
        }

        public static void Min(Vector2Class VectorA, Vector2Class VectorB, Vector2Class Result)
        {
            Microsoft.Xna.Framework.Vector2.Min(ref VectorA.BaseVector, ref VectorB.BaseVector, out Result.BaseVector);
        }

        /// <summary>
        /// Scales in place to unit length; (3,4) becomes (0.6,0.8).
        /// </summary>
        public void Normalize()
        {
            Microsoft.Xna.Framework.Vector2.Normalize(ref this.BaseVector, out this.BaseVector);
        }
    }
}
