/*
 * Describes a box collision shape by its three full side lengths. It relies on the base class's
 * half-size bounds and ray test, and serialises the sides after the common header.
 */
using System.IO;
using Base3DWrappers;
using MadMan3D.Definitions.MadMesh;
using Utilities;

namespace MadMan3DPhysics.Primitives
{
    /// <summary>
    /// An oriented box; Scaling holds its full side lengths. Subtype data: the sides.
    /// </summary>
    public class Box_Geometry : Primitive
    {
        public Box_Geometry(MatrixClass Rotation, Vector3Class Position, Vector3Class Size)
            : base(Rotation, Position)
        {
            // The base HalfExtents halves Scaling. Example: Size (2,4,6) gives bounds of ±(1,2,3)
            // along the box's own axes.
            Scaling.SetValue(Size);
        }

        /// <summary>
        /// Reads the side vector that follows the header Primitive.Read has already consumed.
        /// </summary>
        internal Box_Geometry(BinaryReader breader, MatrixClass Rotation, Vector3Class Position)
            : this(Rotation, Position, SerialUtilities.ReadVector3(breader))
        {
        }

        public override PrimitiveTypes Type { get { return PrimitiveTypes.Box; } }

        protected override MadPrimitives DebugMesh { get { return MadPrimitives.Box; } }

        protected override void WriteData(BinaryWriter bwriter)
        {
            SerialUtilities.Write(bwriter, Scaling);
        }
    }
}
