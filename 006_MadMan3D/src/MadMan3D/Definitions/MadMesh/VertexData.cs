using Base3DWrappers;

namespace MadMan3D.Definitions.MadMesh
{
    /// <summary>
    /// One vertex of a MeshData. Position, normal and uv are always there; each optional part is
    /// null when the mesh has none, and the first vertex decides the layout of the whole mesh.
    /// </summary>
    public class VertexData
    {
        public Vector3Class position;
        public Vector3Class normal;
        public Vector2Class texCoords;
        public Vector4Class tangent;
        public Vector3Class color;
        public Vector4Class bone_indices;
        public Vector4Class bone_weights;
        public Vector3Class[] blend_positions;

        public static VertexData GetVertexData()
        {
            VertexData Result = new VertexData();
            Result.position = Vector3Class.Create();
            Result.normal = Vector3Class.Create();
            Result.texCoords = new Vector2Class();
            return Result;
        }
    }
}
