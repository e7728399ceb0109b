// Triangle meshes collide and are picked by their bounding box, not by their triangles.
using System.IO;
using Base3DWrappers;
using MadMan3D.Definitions.MadMesh;
using Microsoft.Xna.Framework;
using Utilities;

namespace MadMan3DPhysics.Primitives
{
    /// <summary>
    /// A static triangle mesh named from the world's preloaded physics meshes. Collisions and
    /// picking use its bounds, the box of Size centred on its position, not the triangles.
    /// Subtype data: mesh name, size.
    /// </summary>
    public class Trimesh_Geometry : Primitive
    {
        private string meshName;
        private Vector3Class Size = Vector3Class.Create();

        internal Trimesh_Geometry(BinaryReader breader, MatrixClass Rotation, Vector3Class Position)
            : base(Rotation, Position)
        {
            meshName = breader.ReadString();
            SerialUtilities.ReadVector3(breader, Size);
        }

        public override PrimitiveTypes Type { get { return PrimitiveTypes.TriMesh; } }

        public string MeshName { get { return meshName; } }

        internal override Vector3 HalfExtents { get { return Size.BaseVector * Scaling.BaseVector * 0.5f; } }

        protected override MadPrimitives DebugMesh { get { return MadPrimitives.Box; } }

        protected override string DebugMeshName { get { return meshName; } }

        protected override void WriteData(BinaryWriter bwriter)
        {
            bwriter.Write(meshName);
            SerialUtilities.Write(bwriter, Size);
        }
    }
}
