/*
 * Wraps an XNA Quaternion struct in a mutable reference type and exposes its components both as W,
 * X, Y, Z and as R, I, J, K, which read and write the same four fields. Most operations follow one
 * pattern: a SetAs_ method passes the inputs' wrapped structs by ref to the matching XNA static
 * and writes the result straight into this object's field. The caller therefore chooses the target
 * instance instead of receiving a new one. Conversions to and from matrices, Euler angles and
 * axis-angle go through the wrapped fields of MatrixClass and Vector3Class in the same way.
 */
using System;
using Microsoft.Xna.Framework;

namespace Base3DWrappers
{
    public class QuaternionClass
    {
        //Fields
        public Quaternion BaseQuaternion;

        //Constructors
        public QuaternionClass()
        {
            // New instances start as the identity rotation (W = 1, X = Y = Z = 0), not as all
            // zeros.
            BaseQuaternion = Quaternion.Identity;
        }

        internal QuaternionClass(Quaternion BaseQuaternion)
        {
            this.BaseQuaternion = BaseQuaternion;
        }

        public QuaternionClass (QuaternionClass Quat)
        {
            BaseQuaternion = Quat.BaseQuaternion;
        }

        public QuaternionClass(float W, float X, float Y, float Z)
        {
            SetValue(W, X, Y, Z);
        }


        //Properties
        public float W
        {
            get { return BaseQuaternion.W; }
            set { BaseQuaternion.W = value; }
        }

        public float X
        {
            get { return BaseQuaternion.X; }
            set { BaseQuaternion.X = value; }
        }

        public float Y
        {
            get { return BaseQuaternion.Y; }
            set { BaseQuaternion.Y = value; }
        }

        public float Z
        {
            get { return BaseQuaternion.Z; }
            set { BaseQuaternion.Z = value; }
        }

        /// <summary>
        /// R, I, J and K are second names for W, X, Y and Z, so setting R changes W, and so on.
        /// </summary>
        public float R
        {
            get { return BaseQuaternion.W; }
            set { BaseQuaternion.W = value; }
        }

        public float I
        {
            get { return BaseQuaternion.X; }
            set { BaseQuaternion.X = value; }
        }

        public float J
        {
            get { return BaseQuaternion.Y; }
            set { BaseQuaternion.Y = value; }
        }

        public float K
        {
            get { return BaseQuaternion.Z; }
            set { BaseQuaternion.Z = value; }
        }
        


        public void Normalize()
        {
            BaseQuaternion.Normalize();
        }

        public void SetAs_RotationMatrix(MatrixClass M)
        {
            // Overwrites this quaternion with the rotation held in the matrix; the matrix is
            // passed by ref but only read.
            Quaternion.CreateFromRotationMatrix(ref M.BaseMatrix, out this.BaseQuaternion);
        }

        public void SetAs_YawPitchRoll(Vector3Class V)
        {
            // Component mapping: Y is yaw, X is pitch and Z is roll, all in radians as XNA
            // expects.
            Quaternion.CreateFromYawPitchRoll(V.Y, V.X, V.Z, out BaseQuaternion);
        }

        public float this[int index]
        {
            get
            {
                // Index 0 is W, followed by X, Y and Z, while ToString prints X, Y, Z, W. Any
                // index outside 0 to 3 throws.
                switch (index)
                {
                    case 0: return BaseQuaternion.W;
                    case 1: return BaseQuaternion.X;
                    case 2: return BaseQuaternion.Y;
                    case 3: return BaseQuaternion.Z;
                    default: throw new Exception("Bad Vector3 index : " + index);
                }
            }

            set
            {
                switch (index)
                {
                    case 0: BaseQuaternion.W = value; break;
                    case 1: BaseQuaternion.X = value; break;
                    case 2: BaseQuaternion.Y = value; break;
                    case 3: BaseQuaternion.Z = value; break;
                    default: throw new Exception("Bad Vector3 index : " + index);
                }
            }
        }

        

        public void SetValue(float W, float X, float Y, float Z)
        {
            BaseQuaternion.W = W;
            BaseQuaternion.X = X;
            BaseQuaternion.Y = Y;
            BaseQuaternion.Z = Z;
        }

        public void SetValue(QuaternionClass Clone)
        {
            // Reads through the source's properties, so passing this object copies it onto itself
            // with no change.
            BaseQuaternion.W = Clone.W;
            BaseQuaternion.X = Clone.X;
            BaseQuaternion.Y = Clone.Y;
            BaseQuaternion.Z = Clone.Z;
        }

        public void SetAs_Add(QuaternionClass QuatA, QuaternionClass QuatB)
        {
            Quaternion.Add(ref QuatA.BaseQuaternion, ref QuatB.BaseQuaternion, out BaseQuaternion);
        }
        
        public void SetAs_Multiply(QuaternionClass QuatA, QuaternionClass QuatB)
        {
            Quaternion.Multiply(ref QuatA.BaseQuaternion, ref QuatB.BaseQuaternion, out BaseQuaternion);
        }
        
        public void SetAs_Multiply(QuaternionClass QuatA, float Mag)
        {
            Quaternion.Multiply(ref QuatA.BaseQuaternion, Mag, out BaseQuaternion);
        }

        public void SetAs_Concatenate(QuaternionClass QuatA, QuaternionClass QuatB)
        {
            // Concatenate(A, B) gives the same result as SetAs_Multiply(B, A): A's rotation is
            // applied first, then B's.
            Quaternion.Concatenate(ref QuatA.BaseQuaternion, ref QuatB.BaseQuaternion, out BaseQuaternion);

        }


        public void SetAs_Inverse(QuaternionClass Quat)
        {
            Quaternion.Inverse(ref Quat.BaseQuaternion, out BaseQuaternion);
        }

        public void GetRotationMatrix(MatrixClass Result)
        {
            // Fills the caller's matrix from this rotation; the quaternion itself is not changed.
            Matrix.CreateFromQuaternion(ref BaseQuaternion, out Result.BaseMatrix);

        }

        // Quaternion Specific Methods

        public bool IsValid()
        {
            // Only NaN is tested, so infinite components still pass.
            return !(float.IsNaN(I) || float.IsNaN(J) || float.IsNaN(K) || float.IsNaN(R));
        }

        public void SetAs_Lerp(QuaternionClass Quat0, QuaternionClass Quat1, float LVal)
        {
            // LVal runs from Quat0 at 0 toward Quat1 at 1; Lerp blends components linearly, while
            // SLerp follows the arc between the two.
            Quaternion.Lerp(ref Quat0.BaseQuaternion, ref Quat1.BaseQuaternion, LVal, out BaseQuaternion);
        }

        public void SetAs_SLerp(QuaternionClass Quat0, QuaternionClass Quat1, float LVal)
        {
            Quaternion.Slerp(ref Quat0.BaseQuaternion, ref Quat1.BaseQuaternion, LVal, out BaseQuaternion);
        }


        public void SetAs_Subtract(QuaternionClass Quat1, QuaternionClass Quat2)
        {
            Quaternion.Subtract(ref Quat1.BaseQuaternion, ref Quat2.BaseQuaternion, out BaseQuaternion);
        }

        public static void LengthSq(QuaternionClass Quat, out float Result)
        {
            // Sum of the squares of all four components. For example, W = 1, X = 2, Y = 2, Z = 4
            // gives 1 + 4 + 4 + 16 = 25, and Length returns its root, 5.
            Result = (Quat.I * Quat.I) + (Quat.J * Quat.J) + (Quat.K * Quat.K) + (Quat.R * Quat.R);
        }

        public static void Length(QuaternionClass Quat, out float Result)
        {
            Result = (float)Math.Sqrt((Quat.I * Quat.I) + (Quat.J * Quat.J) + (Quat.K * Quat.K) + (Quat.R * Quat.R));
        }


        public void SetAs_Identity()
        {
            // Arguments are W, X, Y, Z, so this sets W = 1 and the vector part to zero.
            SetValue(1, 0, 0, 0);
        }

        public static bool operator ==(QuaternionClass QuatA, QuaternionClass QuatB)
        {
            //Deal With Nulls

            if (((object)QuatA == null) || ((object)QuatB == null))
            {
                // Casting to object compares references without calling this operator again; two
                // nulls are equal, exactly one null is not. When both are present, all four floats
                // must match exactly.
                if ((object)QuatA == null && (object)QuatB == null) return true;

                return false;
            }

            return (QuatA.BaseQuaternion == QuatB.BaseQuaternion);
        }

        public static bool operator !=(QuaternionClass QuatA, QuaternionClass QuatB)
        {
            //Deal With Nulls

            if (((object)QuatA == null) || ((object)QuatB == null))
            {
                if ((object)QuatA == null && (object)QuatB == null) return false;

                return true;
            }

            return (QuatA.BaseQuaternion != QuatB.BaseQuaternion);
        }

        public static QuaternionClass CreateAsIdentity()
        {
            QuaternionClass n = new QuaternionClass();
            // The constructor already gives identity, and this call sets the same value again.
            n.SetAs_Identity();
            return n;
        }

        public void SetAs_SwapYZ(QuaternionClass Clone)
        {
            BaseQuaternion.W = Clone.W;
            BaseQuaternion.X = Clone.X;
            // Y and Z are both read into temporaries before either is written, so Clone may be
            // this same object and the swap still works.
            float TempY = Clone.Z;
            float TempZ = Clone.Y;
            BaseQuaternion.Z = TempZ;
            BaseQuaternion.Y = TempY;
        }

        public void SetAs_AxisAngle(Vector3Class Axis, float Angle)
        {
            Quaternion.CreateFromAxisAngle(ref Axis.BaseVector, Angle, out BaseQuaternion);
        }

        public bool IsEmpty()
        {
            // True only when all four components are zero; the identity from the constructor (W =
            // 1) is not empty.
            return ((X == 0) && (Y == 0) && (Z == 0) && (W == 0));
        }

        public override string ToString()
        {
            return string.Format("{0}, {1}, {2}, {3}", this.X, this.Y, this.Z, this.W);
        }


        
        public override int GetHashCode()
        {
            // The hash comes from the wrapped struct, so quaternions that operator == treats as
            // equal hash alike.
            return this.BaseQuaternion.GetHashCode();
        }
    }
}
