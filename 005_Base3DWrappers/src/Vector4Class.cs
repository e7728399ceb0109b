/*
 * Wraps an XNA Vector4 struct in a mutable reference type whose X, Y, Z and W properties read and
 * write it directly. Equality compares the four floats exactly after null checks, and Transform
 * multiplies by a MatrixClass's wrapped matrix in place.
 */
using Microsoft.Xna.Framework;

namespace Base3DWrappers
{
    public class Vector4Class
    {
        //Fields
        public Vector4 BaseVector;

        //Default Constructor
        public Vector4Class()
        {
            // Default is (0, 0, 0, 0).
            BaseVector = new Vector4();
        }

        //Value Constructor
        public Vector4Class(float X, float Y, float Z, float W)
        {
            BaseVector = new Vector4(X, Y, Z, W);
        }

        internal Vector4Class(Vector4 BaseVector)
        {
            this.BaseVector = BaseVector;
        }

        public float X
        {
            get { return this.BaseVector.X; }
            set { this.BaseVector.X = value; }
        }

        public float Y
        {
            get { return this.BaseVector.Y; }
            set { this.BaseVector.Y = value; }
        }

        public float Z
        {
            get { return this.BaseVector.Z; }
            set { this.BaseVector.Z = value; }
        }

        public float W
        {
            get { return this.BaseVector.W; }
            set { this.BaseVector.W = value; }
        }

        public override string ToString()
        {
            return string.Format("({0}, {1}, {2}, {3})", this.X, this.Y, this.Z, this.W);
        }

        public static bool operator ==(Vector4Class VectorA, Vector4Class VectorB)
        {
            //Deal With Nulls

            if (((object)VectorA == null) || ((object)VectorB == null))
            {
                // Casting to object compares references without calling this operator again; two
                // nulls are equal, exactly one null is not.
                if ((object)VectorA == null && (object)VectorB == null) return true;

                return false;
            }

            return (VectorA.BaseVector == VectorB.BaseVector);
        }

        public static bool operator !=(Vector4Class VectorA, Vector4Class VectorB)
        {
            //Deal With Nulls

            if (((object)VectorA == null) || ((object)VectorB == null))
            {
                if ((object)VectorA == null && (object)VectorB == null) return false;

                return true;
            }

            return (VectorA.BaseVector != VectorB.BaseVector);
        }

        public void SetValue(float X, float Y, float Z, float W)
        {
            BaseVector.X = X;
            BaseVector.Y = Y;
            BaseVector.Z = Z;
            BaseVector.W = W;
        }

        public void Transform(MatrixClass transformMatrix)
        {
            // The same field is both input and output, so the vector is replaced by its transform.
            // The resulting w is kept as is, with no divide by w as in
            // Vector3Class.TransformCoordinate.
            Vector4.Transform(ref BaseVector, ref transformMatrix.BaseMatrix, out BaseVector);
        }

        public bool IsValid()
        {
            // Only NaN is checked, so infinities pass.
            return !(float.IsNaN(X) || float.IsNaN(Y) || float.IsNaN(Z) || float.IsNaN(W));
        }

    }
}
