// Cones collide and are picked by their bounding box, not by the exact cone.
using System.IO;
using Base3DWrappers;
using MadMan3D.Definitions.MadMesh;
using Microsoft.Xna.Framework;

namespace MadMan3DPhysics.Primitives
{
    /// <summary>
    /// A cone along local Z, centred on its position; Scaling is (Radius, Radius, Length).
    /// Collisions and picking use its bounds, the box of half extents (Radius, Radius, Length / 2),
    /// not the exact cone. Subtype data: radius, length.
    /// </summary>
    public class Cone_Geometry : Primitive
    {
        public Cone_Geometry(MatrixClass Rotation, Vector3Class Position, float Radius, float Length)
            : base(Rotation, Position)
        {
            Scaling.SetValue(Radius, Radius, Length);
        }

        internal Cone_Geometry(BinaryReader breader, MatrixClass Rotation, Vector3Class Position)
            : this(Rotation, Position, breader.ReadSingle(), breader.ReadSingle())
        {
        }

        public override PrimitiveTypes Type { get { return PrimitiveTypes.Cone; } }

        public float Radius { get { return Scaling.X; } }

        public float Length { get { return Scaling.Z; } }

        internal override Vector3 HalfExtents { get { return new Vector3(Scaling.X, Scaling.Y, Scaling.Z * 0.5f); } }

        protected override MadPrimitives DebugMesh { get { return MadPrimitives.Cone; } }

        protected override void WriteData(BinaryWriter bwriter)
        {
            bwriter.Write(Radius);
            bwriter.Write(Length);
        }
    }
}
