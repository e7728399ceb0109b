using MadMan3DPhysics.Primitives;
using Microsoft.Xna.Framework;

namespace MadMan3DPhysics
{
    /// <summary>
    /// A collision shape in world space: a sphere, or an oriented box whose axes are the rows of
    /// Axes.
    /// </summary>
    internal struct Shape
    {
        public bool IsSphere;
        public Vector3 Center;
        public float Radius;
        public Matrix Axes;
        public Vector3 Half;

        public static Shape Of(Primitive P)
        {
            Shape S = new Shape();
            S.IsSphere = P is Sphere_Geometry;
            S.Center = P.Position.BaseVector;
            S.Radius = S.IsSphere ? ((Sphere_Geometry)P).Radius : 0;
            S.Axes = P.Rotation.BaseMatrix;
            S.Half = P.HalfExtents;
            return S;
        }

        public static Shape OfBounds(Vector3 Min, Vector3 Max)
        {
            Shape S = new Shape();
            S.Center = (Min + Max) * 0.5f;
            S.Axes = Matrix.Identity;
            S.Half = (Max - Min) * 0.5f;
            return S;
        }

        public Vector3 Axis(int i)
        {
            return i == 0 ? new Vector3(Axes.M11, Axes.M12, Axes.M13)
                : i == 1 ? new Vector3(Axes.M21, Axes.M22, Axes.M23) : new Vector3(Axes.M31, Axes.M32, Axes.M33);
        }

        public float HalfAt(int i)
        {
            return i == 0 ? Half.X : i == 1 ? Half.Y : Half.Z;
        }

        /// <summary>
        /// The box point furthest along Direction; a face or edge centre when Direction lies flat
        /// to it.
        /// </summary>
        public Vector3 Support(Vector3 Direction)
        {
            Vector3 P = Center;
            for (int i = 0; i < 3; i++)
            {
                float d = Vector3.Dot(Direction, Axis(i));
                P += Axis(i) * HalfAt(i) * (System.Math.Abs(d) < 1e-4f ? 0 : System.Math.Sign(d));
            }
            return P;
        }

        public Vector3 ClosestPoint(Vector3 Point)
        {
            Vector3 P = Center;
            for (int i = 0; i < 3; i++)
            {
                P += Axis(i) * MathHelper.Clamp(Vector3.Dot(Point - Center, Axis(i)), -HalfAt(i), HalfAt(i));
            }
            return P;
        }
    }

    /// <summary>
    /// Exact overlap tests for sphere and box pairs. Each gives the contact point, the normal
    /// pointing toward A and the depth of overlap.
    /// </summary>
    internal static class Collision
    {
        public static bool Test(Shape A, Shape B, out Vector3 Pos, out Vector3 Normal, out float Depth)
        {
            if (A.IsSphere && B.IsSphere)
            {
                Vector3 d = A.Center - B.Center;
                float Distance = d.Length();
                Depth = A.Radius + B.Radius - Distance;
                Normal = Distance > 1e-6f ? d / Distance : Vector3.Up;
                Pos = B.Center + Normal * (B.Radius - Depth * 0.5f);
                return Depth > 0;
            }
            if (A.IsSphere)
            {
                return SphereBox(A, B, out Pos, out Normal, out Depth);
            }
            if (B.IsSphere)
            {
                bool Hit = SphereBox(B, A, out Pos, out Normal, out Depth);
                Normal = -Normal;
                return Hit;
            }
            return Boxes(A, B, out Pos, out Normal, out Depth);
        }

        private static bool SphereBox(Shape S, Shape B, out Vector3 Pos, out Vector3 Normal, out float Depth)
        {
            Vector3 d = S.Center - B.Center;
            float[] Local = new float[3], Clamped = new float[3];
            bool Inside = true;
            for (int i = 0; i < 3; i++)
            {
                Local[i] = Vector3.Dot(d, B.Axis(i));
                Clamped[i] = MathHelper.Clamp(Local[i], -B.HalfAt(i), B.HalfAt(i));
                Inside &= Clamped[i] == Local[i];
            }
            Vector3 Surface = B.Center;
            Normal = Vector3.Zero;
            Depth = 0;
            if (Inside)
            {
                // The centre is in the box: push out through the nearest face.
                int k = 0;
                for (int i = 1; i < 3; i++)
                {
                    if (B.HalfAt(i) - System.Math.Abs(Local[i]) < B.HalfAt(k) - System.Math.Abs(Local[k])) k = i;
                }
                float Side = Local[k] >= 0 ? 1 : -1;
                Depth = S.Radius + B.HalfAt(k) - System.Math.Abs(Local[k]);
                Clamped[k] = Side * B.HalfAt(k);
                Normal = B.Axis(k) * Side;
            }
            for (int i = 0; i < 3; i++)
            {
                Surface += B.Axis(i) * Clamped[i];
            }
            if (!Inside)
            {
                Vector3 Away = S.Center - Surface;
                float Distance = Away.Length();
                Depth = S.Radius - Distance;
                Normal = Distance > 1e-6f ? Away / Distance : Vector3.Up;
            }
            Pos = Surface;
            return Depth > 0;
        }

        /// <summary>
        /// Separating-axis test over both boxes' face axes and their edge crosses; the normal is
        /// the axis of least overlap, the point lies between the two boxes' deepest features.
        /// </summary>
        private static bool Boxes(Shape A, Shape B, out Vector3 Pos, out Vector3 Normal, out float Depth)
        {
            Vector3 d = A.Center - B.Center;
            Depth = float.MaxValue;
            Normal = Vector3.Up;
            Pos = Vector3.Zero;
            for (int i = 0; i < 15; i++)
            {
                Vector3 Axis = i < 3 ? A.Axis(i) : i < 6 ? B.Axis(i - 3) : Vector3.Cross(A.Axis((i - 6) / 3), B.Axis((i - 6) % 3));
                float Length = Axis.Length();
                if (Length < 1e-4f) continue;
                Axis /= Length;
                float Reach = 0;
                for (int j = 0; j < 3; j++)
                {
                    Reach += System.Math.Abs(Vector3.Dot(Axis, A.Axis(j))) * A.HalfAt(j) + System.Math.Abs(Vector3.Dot(Axis, B.Axis(j))) * B.HalfAt(j);
                }
                float Distance = Vector3.Dot(d, Axis);
                float Overlap = Reach - System.Math.Abs(Distance);
                if (Overlap <= 0) return false;
                // Edge axes must beat the face axes clearly, which keeps resting contacts on faces.
                if (Overlap < Depth - (i < 6 ? 0 : 1e-3f))
                {
                    Depth = Overlap;
                    Normal = Distance < 0 ? -Axis : Axis;
                }
            }
            Pos = (B.ClosestPoint(A.Support(-Normal)) + A.ClosestPoint(B.Support(Normal))) * 0.5f;
            return true;
        }
    }
}
