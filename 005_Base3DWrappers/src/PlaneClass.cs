/*
 * Wraps an XNA Plane, whose normal gives A, B and C and whose D is the offset, and keeps a public
 * Normal vector in step with it. Every constructor and every method that changes BasePlane ends
 * with UpdateNormal, so Normal matches the plane after any call into this class. The class offers
 * signed distance, projection onto the plane, normalizing, transforming by a matrix, building from
 * a point and normal, flipping sides, and a test of an axis-aligned box against the plane.
 */
using System;

namespace Base3DWrappers
{
    public class PlaneClass
    {
        public Microsoft.Xna.Framework.Plane BasePlane;
        /// <summary>
        /// A separate copy of the normal: writing to it does not change BasePlane, and writing
        /// BasePlane directly leaves it stale until a method of this class calls UpdateNormal.
        /// </summary>
        public Vector3Class Normal = Vector3Class.Create(0, 0, 0);
        /// <summary>
        /// Scratch vector reused by ClosestPoint so that each call avoids an allocation.
        /// </summary>
        private Vector3Class tempV = Vector3Class.Create();

        public PlaneClass()
        {
            BasePlane = new Microsoft.Xna.Framework.Plane();
            UpdateNormal();
        }

        public PlaneClass(float A, float B, float C, float D)
        {
            BasePlane = new Microsoft.Xna.Framework.Plane(A, B, C, D);
            UpdateNormal();
        }

        public PlaneClass(Vector3Class Normal, float D)
        {
            BasePlane = new Microsoft.Xna.Framework.Plane(Normal.X, Normal.Y, Normal.Z, D);
            UpdateNormal();
        }

        internal PlaneClass(Microsoft.Xna.Framework.Plane BasePlane)
        {
            this.BasePlane = BasePlane;
            UpdateNormal();
        }

        private void UpdateNormal()
        {
            Normal.X = BasePlane.Normal.X;
            Normal.Y = BasePlane.Normal.Y;
            Normal.Z = BasePlane.Normal.Z;
        }

        public float A
        {
            get
            {
                return BasePlane.Normal.X;
            }
        }

        public float B
        {
            get
            {
                return BasePlane.Normal.Y;
            }
        }

        public float C
        {
            get
            {
                return BasePlane.Normal.Z;
            }
        }

        public float D
        {
            get
            {
                return BasePlane.D;
            }
        }

        /// <summary>
        /// Signed value A*x+B*y+C*z+D: positive on the side the normal points to and zero on the
        /// plane. It is a true distance only when the normal has unit length. For plane (0,1,0,-2)
        /// and point (5,3,0): 3 - 2 = 1.
        /// </summary>
        public float PointDistance(Vector3Class Point)
        {
            return A * Point.X + B * Point.Y + C * Point.Z + D;
        }

        /// <summary>
        /// Moves Position back along the normal by its signed distance. For plane (0,1,0,-2) and
        /// (5,3,0): distance 1, tempV (0,1,0), Result (5,2,0). The result lies exactly on the plane
        /// only when the normal has unit length.
        /// </summary>
        public void ClosestPoint(Vector3Class Position, Vector3Class Result)
        {
            float DistanceFromPlane = PointDistance(Position);
            Vector3Class.Multiply(Normal, ref DistanceFromPlane, tempV);
            Vector3Class.Subtract(Position, tempV, Result);
        }

        /// <summary>
        /// Includes D, so it gives the same value as PointDistance rather than a pure dot product
        /// with the normal.
        /// </summary>
        public float Dot(Vector3Class Vector)
        {
            return A * Vector.X + B * Vector.Y + C * Vector.Z + D;
        }

        public void Normalize()
        {
            BasePlane.Normalize();
            UpdateNormal();
        }

        /// <summary>
        /// BasePlane is passed as both ref input and out result, so it is replaced in place.
        /// </summary>
        public void Transform(MatrixClass Matrix)
        {
            Microsoft.Xna.Framework.Plane.Transform(ref BasePlane, ref Matrix.BaseMatrix, out BasePlane);
            UpdateNormal();
        }

        /// <summary>
        /// The parameter Normal hides the field, so the lines below read the argument, while
        /// UpdateNormal still writes the field. D becomes -(N·P), so PointDistance(Point) is 0. For
        /// N (0,1,0) and P (0,2,0): D = -2.
        /// </summary>
        public void SetFromPointNormal(Vector3Class Point, Vector3Class Normal)
        {
            BasePlane.Normal.X = Normal.X;
            BasePlane.Normal.Y = Normal.Y;
            BasePlane.Normal.Z = Normal.Z;
            Vector3Class.Dot(Normal, Point, out BasePlane.D);
            BasePlane.D = -BasePlane.D;
            UpdateNormal();
        }

        /// <summary>
        /// Negating all four values keeps the same set of points but swaps which side gives
        /// positive distances.
        /// </summary>
        public void Invert()
        {
            BasePlane.Normal.X = -BasePlane.Normal.X;
            BasePlane.Normal.Y = -BasePlane.Normal.Y;
            BasePlane.Normal.Z = -BasePlane.Normal.Z;
            BasePlane.D = -BasePlane.D;
            UpdateNormal();
        }

        public void SetValue(float A, float B, float C, float D)
        {
            BasePlane.Normal.X = A;
            BasePlane.Normal.Y = B;
            BasePlane.Normal.Z = C;
            BasePlane.D = D;
            UpdateNormal();
        }

        public void SetValue(PlaneClass ClipPlane)
        {
            BasePlane.Normal.X = ClipPlane.BasePlane.Normal.X;
            BasePlane.Normal.Y = ClipPlane.BasePlane.Normal.Y;
            BasePlane.Normal.Z = ClipPlane.BasePlane.Normal.Z;
            BasePlane.D = ClipPlane.BasePlane.D;
            UpdateNormal();
        }

        public void SetValue(Vector3Class Vector, ref float Val)
        {
            BasePlane.Normal.X = Vector.BaseVector.X;
            BasePlane.Normal.Y = Vector.BaseVector.Y;
            BasePlane.Normal.Z = Vector.BaseVector.Z;
            BasePlane.D = Val;
            UpdateNormal();
        }

        /// <summary>
        /// Picks the box corner lying farthest against the normal: min on axes where the normal
        /// component is positive, max otherwise. If even that corner is on the positive side, the
        /// whole box is, and the method returns false. With a zero component either choice gives
        /// the same value.
        /// </summary>
        public bool BoundingBoxInside(Vector3Class min, Vector3Class max)
        {
            float InsideX = 0;
            float InsideY = 0;
            float InsideZ = 0;

            if (BasePlane.Normal.X > 0)
            {
                if (BasePlane.Normal.Y > 0)
                {
                    if (BasePlane.Normal.Z > 0)
                    {
                        InsideX = min.X;
                        InsideY = min.Y;
                        InsideZ = min.Z;
                    }
                    else
                    {
                        InsideX = min.X;
                        InsideY = min.Y;
                        InsideZ = max.Z;
                    }
                }
                else
                {
                    if (BasePlane.Normal.Z > 0)
                    {
                        InsideX = min.X;
                        InsideY = max.Y;
                        InsideZ = min.Z;
                    }
                    else
                    {
                        InsideX = min.X;
                        InsideY = max.Y;
                        InsideZ = max.Z;
                    }
                }
            }
            else
            {
                if (BasePlane.Normal.Y > 0)
                {
                    if (BasePlane.Normal.Z > 0)
                    {
                        InsideX = max.X;
                        InsideY = min.Y;
                        InsideZ = min.Z;
                    }
                    else
                    {
                        InsideX = max.X;
                        InsideY = min.Y;
                        InsideZ = max.Z;
                    }
                }
                else
                {
                    if (BasePlane.Normal.Z > 0)
                    {
                        InsideX = max.X;
                        InsideY = max.Y;
                        InsideZ = min.Z;
                    }
                    else
                    {
                        InsideX = max.X;
                        InsideY = max.Y;
                        InsideZ = max.Z;
                    }
                }
            }

            // Example: plane (0,1,0,-2), box min (0,3,0), max (1,4,1). The chosen corner is
            // (1,3,1), which gives 3 - 2 = 1 > 0, so the result is false. A distance of exactly 0
            // counts as inside.
            if (A * InsideX + B * InsideY + C * InsideZ + D > 0)
            {
                return false;
            }
            return true;
        }
    }
}
