/*
 * Describes a sphere collision shape whose radius is kept in all three components of Scaling. It
 * overrides the bounds and ray test so that both use that radius, and serialises it as a single
 * float after the common header.
 */
using System.IO;
using Base3DWrappers;
using MadMan3D.Definitions.MadMesh;
using Microsoft.Xna.Framework;

namespace MadMan3DPhysics.Primitives
{
    /// <summary>
    /// A sphere; its radius is Scaling.X. Subtype data: the radius.
    /// </summary>
    public class Sphere_Geometry : Primitive
    {
        public Sphere_Geometry(MatrixClass Rotation, Vector3Class Position, float Radius)
            : base(Rotation, Position)
        {
            // All three components hold the radius, so the debug mesh is scaled equally on every
            // axis.
            Scaling.SetValue(Radius, Radius, Radius);
        }

        protected internal Sphere_Geometry(BinaryReader breader, MatrixClass Rotation, Vector3Class Position)
            : this(Rotation, Position, breader.ReadSingle())
        {
        }

        public override PrimitiveTypes Type { get { return PrimitiveTypes.Sphere; } }

        public float Radius { get { return Scaling.X; } }

        /// <summary>
        /// Scaling holds the radius rather than the diameter, so it is not halved. Example: radius
        /// 1.5 gives bounds of ±1.5 on every axis.
        /// </summary>
        internal override Vector3 HalfExtents { get { return new Vector3(Scaling.X); } }

        internal override float RayDistance(Vector3 Origin, Vector3 Direction)
        {
            // Uses only the world position, since rotation does not change a sphere; normalising
            // the direction keeps the distance in world units.
            Ray ray = new Ray(Origin, Vector3.Normalize(Direction));
            float? Distance = ray.Intersects(new BoundingSphere(Position.BaseVector, Radius));
            return Distance.HasValue ? Distance.Value : float.MaxValue;
        }

        protected override MadPrimitives DebugMesh { get { return MadPrimitives.Sphere; } }

        protected override void WriteData(BinaryWriter bwriter)
        {
            // A single float, matching what the reading constructor takes.
            bwriter.Write(Radius);
        }
    }
}
