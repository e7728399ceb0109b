/*
 * Builds a mesh's vertex and index data from a stream of per-vertex floats or from an already
 * packed ByteMesh, and packs it into device-ready byte and index arrays. The usual order is to
 * read or fill the arrays, then call FinalizeMesh to set the counts, then CreateFinalByteArrays.
 * WriteAsByteArray does those last steps itself and also writes the result. VertexStride and the
 * packing loop both take the layout from the first vertex and the static BlendIndexAsFloat flag,
 * so they must agree.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using Base3DWrappers;

namespace MadMan3D.Definitions.MadMesh
{
    /// <summary>
    /// A mesh on the CPU: its vertices and indices, and the packed arrays the device takes. The
    /// packed vertex is position 12, normal 12, uv 8, then instance uv 8 (instanced only),
    /// tangent 16, color 12, blend indices 16 or 8, weights 16 and 12 per blend mesh, as
    /// MeshData3D declares it. Instanced meshes repeat the vertices once per instance, with the
    /// instance number in the instance uv.
    /// </summary>
    public class MeshData
    {
        /// <summary>
        /// Shared by every mesh: when set, blend indices are packed as four floats (16 bytes),
        /// otherwise as four 16-bit integers (8 bytes). Changing it between computing a stride and
        /// packing would make the two disagree.
        /// </summary>
        public static bool BlendIndexAsFloat = false;

        public string name;
        public VertexData[] vertices;
        public short[] indices_short;
        public int[] indices_int;
        /// <summary>
        /// A count of zero or less counts as unset, and FinalizeMesh(false) then fills it from the
        /// arrays.
        /// </summary>
        public int VertexCount, IndexCount, FacesCount, BlendMeshCount;

        public byte[] FinalVertices;
        public int FinalVerticesLength;
        public short[] FinalIndices_Short;
        public int[] FinalIndices_Int;
        public int FinalIndicesLength;

        /// <summary>
        /// finalized tells WriteAsByteArray whether FinalizeMesh still has to run; byteload marks a
        /// mesh that came in packed and has no vertices array.
        /// </summary>
        protected bool finalized, byteload;
        protected int byteload_FacesCount, byteload_VertexCount, byteload_instancecount;

        public MeshData()
        {
        }

        /// <summary>
        /// Copies references, not contents: both meshes share the same vertex objects and index
        /// arrays. The packed arrays are not copied, so the new mesh must be packed itself.
        /// </summary>
        public MeshData(MeshData Source)
        {
            name = Source.name;
            vertices = Source.vertices;
            indices_short = Source.indices_short;
            indices_int = Source.indices_int;
            VertexCount = Source.VertexCount;
            IndexCount = Source.IndexCount;
            FacesCount = Source.FacesCount;
            BlendMeshCount = Source.BlendMeshCount;
        }

        /// <summary>
        /// Reads a mesh file: name, vertex count, which optional parts it has, the blend mesh
        /// count, the vertices, then the indices. In bytemode the stream holds a packed byte mesh
        /// instead, which is kept as the final arrays.
        /// </summary>
        public MeshData(BinaryReader breader, bool bytemode, bool UseGlobalArrays)
        {
            // In byte mode the packed arrays are taken as they are and nothing is unpacked into
            // vertices.
            if (bytemode)
            {
                ByteMesh Packed = new ByteMesh(breader);
                name = Packed.Name;
                BlendMeshCount = Packed.BlendMeshCount;
                FinalVertices = Packed.FinalVertices;
                FinalVerticesLength = Packed.FinalVerticesLength;
                FinalIndices_Short = Packed.FinalIndices_Short;
                FinalIndices_Int = Packed.FinalIndices_Int;
                // ByteMesh sets exactly one of the two index arrays, so the length comes from
                // whichever one is not null.
                FinalIndicesLength = FinalIndices_Short != null ? FinalIndices_Short.Length : FinalIndices_Int.Length;
                byteload = true;
                byteload_FacesCount = Packed.FacesCount;
                byteload_VertexCount = Packed.VertexCount;
                byteload_instancecount = Packed.InstanceCount;
                // Marked finalized so that WriteAsByteArray does not call FinalizeMesh on a mesh
                // without vertices.
                finalized = true;
                return;
            }

            name = breader.ReadString();
            VertexCount = breader.ReadInt32();
            bool HasTangent = breader.ReadBoolean();
            bool HasColor = breader.ReadBoolean();
            bool HasBones = breader.ReadBoolean();
            BlendMeshCount = breader.ReadInt32();
            vertices = new VertexData[VertexCount];
            for (int i = 0; i < VertexCount; i++)
            {
                // Starts each vertex with position, normal and uv objects; the optional parts
                // below stay null unless their flag is set.
                VertexData v = VertexData.GetVertexData();
                v.position.SetValue(breader.ReadSingle(), breader.ReadSingle(), breader.ReadSingle());
                v.normal.SetValue(breader.ReadSingle(), breader.ReadSingle(), breader.ReadSingle());
                v.texCoords.SetValue(breader.ReadSingle(), breader.ReadSingle());
                if (HasTangent) v.tangent = new Vector4Class(breader.ReadSingle(), breader.ReadSingle(), breader.ReadSingle(), breader.ReadSingle());
                if (HasColor) v.color = Vector3Class.Create(breader.ReadSingle(), breader.ReadSingle(), breader.ReadSingle());
                if (HasBones)
                {
                    v.bone_indices = new Vector4Class(breader.ReadSingle(), breader.ReadSingle(), breader.ReadSingle(), breader.ReadSingle());
                    v.bone_weights = new Vector4Class(breader.ReadSingle(), breader.ReadSingle(), breader.ReadSingle(), breader.ReadSingle());
                }
                // Always created, with zero length when there are no blend meshes, so the packing
                // loop can index it for every count.
                v.blend_positions = new Vector3Class[BlendMeshCount];
                for (int b = 0; b < BlendMeshCount; b++)
                {
                    v.blend_positions[b] = Vector3Class.Create(breader.ReadSingle(), breader.ReadSingle(), breader.ReadSingle());
                }
                vertices[i] = v;
            }
            IndexCount = breader.ReadInt32();
            // True means 16-bit indices; only that array is filled, and the other stays null for
            // the later checks.
            if (breader.ReadBoolean())
            {
                indices_short = new short[IndexCount];
                for (int i = 0; i < IndexCount; i++) indices_short[i] = breader.ReadInt16();
            }
            else
            {
                indices_int = new int[IndexCount];
                for (int i = 0; i < IndexCount; i++) indices_int[i] = breader.ReadInt32();
            }
        }

        /// <summary>
        /// The byte-mesh file for one byte order: "_be" for swapped (big-endian), "_le" otherwise.
        /// </summary>
        public static string ConvertFilename(string basefile, bool SwapEndian)
        {
            // For example, "tree" with SwapEndian set gives "tree_be".
            return basefile + (SwapEndian ? "_be" : "_le");
        }

        /// <summary>
        /// Fills the counts from the arrays (all of them when Recount is set, otherwise only those
        /// still unset); every three indices make a face.
        /// </summary>
        public void FinalizeMesh(bool Recount)
        {
            // Example: VertexCount 0 with 24 vertices gives 24, while VertexCount 10 with Recount
            // false stays 10 even if the array is longer.
            if (Recount || VertexCount <= 0) VertexCount = vertices.Length;
            if (Recount || IndexCount <= 0) IndexCount = indices_short != null ? indices_short.Length : indices_int.Length;
            // Always recomputed by integer division: 36 indices give 12 faces, and 10 indices give
            // 3.
            FacesCount = IndexCount / 3;
            finalized = true;
        }

        private int VertexStride(bool instanced)
        {
            VertexData v = vertices[0];
            // The 32 bytes are position 12 plus normal 12 plus uv 8, and instancing adds 8 for the
            // instance uv. Example: tangent and colour, no bones, not instanced, two blend meshes
            // gives 32 + 16 + 12 + 24 = 84.
            int Stride = 32 + (instanced ? 8 : 0);
            // The cast to object makes this a reference null test that ignores any == operator the
            // vector type may define.
            if ((object)v.tangent != null) Stride += 16;
            if (v.color != null) Stride += 12;
            if (v.bone_weights != null) Stride += (BlendIndexAsFloat ? 16 : 8) + 16;
            return Stride + 12 * BlendMeshCount;
        }

        /// <summary>
        /// Packs the vertices and indices, instancecount times over, in the host's byte order when
        /// NativeOrder is set and in the other order otherwise.
        /// </summary>
        public void CreateFinalByteArrays(int instancecount, bool NativeOrder)
        {
            // True when the output should be little-endian. On a little-endian host, NativeOrder
            // true gives little-endian output and false gives big-endian.
            bool Little = NativeOrder == BitConverter.IsLittleEndian;
            bool Instanced = instancecount > 1;
            // The first vertex decides which optional parts are written for every vertex, so each
            // vertex must have every part the first one has.
            VertexData First = vertices[0];
            int Stride = VertexStride(Instanced);
            // Example: stride 40, 100 vertices and 3 instances give 12000 bytes; each instance
            // repeats all the vertices in order.
            FinalVertices = new byte[Stride * VertexCount * instancecount];
            FinalVerticesLength = FinalVertices.Length;
            int o = 0;
            for (int inst = 0; inst < instancecount; inst++)
            {
                for (int i = 0; i < VertexCount; i++)
                {
                    VertexData v = vertices[i];
                    o = Put(o, Little, v.position.X, v.position.Y, v.position.Z);
                    o = Put(o, Little, v.normal.X, v.normal.Y, v.normal.Z);
                    o = Put(o, Little, v.texCoords.X, v.texCoords.Y);
                    // The instance number goes in as a float in the first instance uv component,
                    // with 0 in the second.
                    if (Instanced) o = Put(o, Little, inst, 0);
                    if ((object)First.tangent != null) o = Put(o, Little, v.tangent.X, v.tangent.Y, v.tangent.Z, v.tangent.W);
                    if (First.color != null) o = Put(o, Little, v.color.X, v.color.Y, v.color.Z);
                    if (First.bone_weights != null)
                    {
                        Vector4Class bi = v.bone_indices;
                        if (BlendIndexAsFloat)
                        {
                            o = Put(o, Little, bi.X, bi.Y, bi.Z, bi.W);
                        }
                        else
                        {
                            foreach (float f in new float[] { bi.X, bi.Y, bi.Z, bi.W })
                            {
                                if (Little) BinaryPrimitives.WriteInt16LittleEndian(FinalVertices.AsSpan(o), (short)f);
                                else BinaryPrimitives.WriteInt16BigEndian(FinalVertices.AsSpan(o), (short)f);
                                o += 2;
                            }
                        }
                        o = Put(o, Little, v.bone_weights.X, v.bone_weights.Y, v.bone_weights.Z, v.bone_weights.W);
                    }
                    for (int b = 0; b < BlendMeshCount; b++)
                    {
                        o = Put(o, Little, v.blend_positions[b].X, v.blend_positions[b].Y, v.blend_positions[b].Z);
                    }
                }
            }

            // Example: 6 indices, 4 vertices and 2 instances give 12 indices. Index 2 of the
            // second copy lands at position 8 and becomes 2 + 4 = 6, pointing into that copy's
            // vertices.
            FinalIndicesLength = IndexCount * instancecount;
            FinalIndices_Short = null;
            FinalIndices_Int = null;
            if (indices_short != null) FinalIndices_Short = new short[FinalIndicesLength];
            else FinalIndices_Int = new int[FinalIndicesLength];
            for (int inst = 0; inst < instancecount; inst++)
            {
                for (int i = 0; i < IndexCount; i++)
                {
                    int k = inst * IndexCount + i;
                    if (FinalIndices_Short != null) FinalIndices_Short[k] = (short)(indices_short[i] + inst * VertexCount);
                    else FinalIndices_Int[k] = indices_int[i] + inst * VertexCount;
                }
            }
        }

        /// <summary>
        /// Writes each value as four bytes at Offset in the chosen order and returns the offset
        /// just past them, so calls can be chained.
        /// </summary>
        private int Put(int Offset, bool Little, params float[] Values)
        {
            foreach (float f in Values)
            {
                if (Little) BinaryPrimitives.WriteSingleLittleEndian(FinalVertices.AsSpan(Offset), f);
                else BinaryPrimitives.WriteSingleBigEndian(FinalVertices.AsSpan(Offset), f);
                Offset += 4;
            }
            return Offset;
        }

        /// <summary>
        /// Writes the packed mesh as ByteMesh reads it, byte-swapped when SwapEndian is set.
        /// </summary>
        public void WriteAsByteArray(BinaryWriter bwriter, int InstanceCount, bool SwapEndian)
        {
            // Counts are filled only if the mesh is not yet finalized; a mesh already finalized
            // keeps the counts it has.
            if (!finalized) FinalizeMesh(false);
            // Packs in non-native order when swapping, so the vertex bytes are already in the
            // target order when they are written raw below.
            CreateFinalByteArrays(InstanceCount, !SwapEndian);
            bwriter.Write(name);
            // The four counts are written in the order ByteMesh reads them, each byte-reversed
            // when swapping; the name before them is written as is.
            foreach (int Value in new int[] { InstanceCount, FacesCount, VertexCount, BlendMeshCount })
            {
                bwriter.Write(SwapEndian ? BinaryPrimitives.ReverseEndianness(Value) : Value);
            }
            // The stride is computed again with the same instancing rule used for packing, so it
            // matches the vertex bytes.
            short Size = (short)VertexStride(InstanceCount > 1);
            bwriter.Write(SwapEndian ? BinaryPrimitives.ReverseEndianness(Size) : Size);
            // The three part flags come from the first vertex, as the stride did; single-byte
            // booleans need no swapping.
            bwriter.Write((object)vertices[0].tangent != null);
            bwriter.Write(vertices[0].color != null);
            bwriter.Write(vertices[0].bone_weights != null);
            bwriter.Write(SwapEndian ? BinaryPrimitives.ReverseEndianness(FinalVerticesLength) : FinalVerticesLength);
            bwriter.Write(FinalVertices, 0, FinalVerticesLength);
            bwriter.Write(FinalIndices_Short != null);
            bwriter.Write(SwapEndian ? BinaryPrimitives.ReverseEndianness(FinalIndicesLength) : FinalIndicesLength);
            for (int i = 0; i < FinalIndicesLength; i++)
            {
                // Each index is reversed on its own, since the index arrays hold host-order
                // values.
                if (FinalIndices_Short != null) bwriter.Write(SwapEndian ? BinaryPrimitives.ReverseEndianness(FinalIndices_Short[i]) : FinalIndices_Short[i]);
                else bwriter.Write(SwapEndian ? BinaryPrimitives.ReverseEndianness(FinalIndices_Int[i]) : FinalIndices_Int[i]);
            }
        }

        /// <summary>
        /// Frees the CPU-side data once the mesh is on the device.
        /// </summary>
        public void Dispose()
        {
            // Only references are dropped: the counts stay, but the mesh can no longer be packed
            // or written.
            vertices = null;
            indices_short = null;
            indices_int = null;
            FinalVertices = null;
            FinalIndices_Short = null;
            FinalIndices_Int = null;
        }
    }
}
