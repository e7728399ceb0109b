/*
 * Reads one packed mesh from a stream field by field, with no byte-order conversion, and keeps the
 * vertex bytes and index array exactly as stored. MeshData's byte-mode constructor takes its
 * counts and arrays from here.
 */
using System.IO;

namespace MadMan3D.Definitions.MadMesh
{
    /// <summary>
    /// A mesh already packed for the device, as MeshData.WriteAsByteArray writes it: name, counts,
    /// vertex size, the optional parts, the vertex bytes, then short or int indices.
    /// </summary>
    public class ByteMesh
    {
        public string Name { get; set; }
        public int InstanceCount;
        public int FacesCount;
        public int VertexCount;
        public int BlendMeshCount;
        /// <summary>
        /// The per-vertex stride in bytes, as computed when the mesh was packed.
        /// </summary>
        public short VertexSize;
        public bool HasTangent;
        public bool HasColor;
        public bool HasBoneWeights;
        public byte[] FinalVertices;
        public int FinalVerticesLength;
        public short[] FinalIndices_Short;
        public int[] FinalIndices_Int;

        public ByteMesh(BinaryReader breader)
        {
            Name = breader.ReadString();
            InstanceCount = breader.ReadInt32();
            FacesCount = breader.ReadInt32();
            VertexCount = breader.ReadInt32();
            BlendMeshCount = breader.ReadInt32();
            VertexSize = breader.ReadInt16();
            HasTangent = breader.ReadBoolean();
            HasColor = breader.ReadBoolean();
            HasBoneWeights = breader.ReadBoolean();
            FinalVerticesLength = breader.ReadInt32();
            FinalVertices = breader.ReadBytes(FinalVerticesLength);
            // Picks the index width: only the matching array is created and the other stays null,
            // which MeshData uses to tell which one holds the indices.
            bool ShortIndices = breader.ReadBoolean();
            // A count of indices, not of bytes; each index is read below as 2 or 4 bytes.
            int IndexCount = breader.ReadInt32();
            if (ShortIndices)
            {
                FinalIndices_Short = new short[IndexCount];
                for (int i = 0; i < IndexCount; i++)
                {
                    FinalIndices_Short[i] = breader.ReadInt16();
                }
            }
            else
            {
                FinalIndices_Int = new int[IndexCount];
                for (int i = 0; i < IndexCount; i++)
                {
                    FinalIndices_Int[i] = breader.ReadInt32();
                }
            }
        }
    }
}
