/*
 * Turns loaded mesh data into a device mesh. It is built from an existing MeshData or read from a
 * binary stream. AddMeshToDeviceManager finalizes the data if needed and derives a vertex layout
 * from the first vertex and the instancing mode. It then passes the packed vertex and index arrays
 * to the mesh manager and disposes itself. The layout builder also records the vertex stride that
 * the create call needs, so it must run before that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using MadMan3D.Definitions.MadMesh;
using MadMan3D.Definitions.MadShaders;
using Microsoft.Xna.Framework.Graphics;
using MadMan3D.Rendering.DeviceManager;
using MadMan3D.Definitions;

namespace MadMan3D.Rendering.MadMesh3D
{
    internal class MeshData3D : MeshData
    {
        /// <summary>
        /// Vertex stride in bytes; stays -1 until getFinalMeshVertexElements has run.
        /// </summary>
        private int final_mesh_vertex_byte_size = -1;
        /// <summary>
        /// Example: with no instancing, tangent, colour or bones and BlendMeshCount 0, the offsets
        /// are 0, 12 and 24, giving a 32-byte stride. Adding instancing and a tangent gives 32 + 8
        /// + 16 = 56.
        /// </summary>
        private VertexElement[] getFinalMeshVertexElements(bool instanced)
        {
            List<VertexElement> elements = new List<VertexElement>();
            short offset = 0;
            elements.Add(new VertexElement(offset, VertexElementFormat.Vector3, VertexElementUsage.Position, 0));
            offset += 3 * 4;
            elements.Add(new VertexElement(offset, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0));
            offset += 3 * 4;
            elements.Add(new VertexElement(offset, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0));
            offset += 2 * 4;
            if (instanced) { elements.Add(new VertexElement(offset, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 1)); offset += 2 * 4; }
            // The first vertex decides the layout for every vertex, so the arrays must hold at
            // least one vertex.
            if ((object)vertices[0].tangent != null) { elements.Add(new VertexElement(offset, VertexElementFormat.Vector4, VertexElementUsage.Tangent, 0)); offset += 4 * 4; }
            if (vertices[0].color != null) { elements.Add(new VertexElement(offset, VertexElementFormat.Vector3, VertexElementUsage.Color, 0)); offset += 3 * 4; }
            if (vertices[0].bone_weights != null)
            {
                // Float indices take 16 bytes; Short4 takes 8 bytes, written as 2 * 4.
                if (MeshData.BlendIndexAsFloat) { elements.Add(new VertexElement(offset, VertexElementFormat.Vector4, VertexElementUsage.BlendIndices, 0)); offset += 4 * 4; }
                else { elements.Add(new VertexElement(offset, VertexElementFormat.Short4, VertexElementUsage.BlendIndices, 0)); offset += 2 * 4; }
                elements.Add(new VertexElement(offset, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 0)); offset += 4 * 4;
            }
            // Each blend mesh adds one 12-byte position at usage index 1 + i, after the base
            // position at index 0.
            for (int i = 0; i < BlendMeshCount; i++)
            {
                elements.Add(new VertexElement(offset, VertexElementFormat.Vector3, VertexElementUsage.Position, (byte)(1 + i)));
                offset += 3 * 4;
            }
            final_mesh_vertex_byte_size = offset;
            return elements.ToArray();
        }

        /// <summary>
        /// Counts that are not positive are taken from the array lengths. Short indices are checked
        /// first, so the int array is used only when no short array set the count.
        /// </summary>
        public MeshData3D(MeshData MeshData) : base(MeshData) { if (VertexCount <= 0) { VertexCount = vertices.Length; } if (IndexCount <= 0 && indices_short != null) { IndexCount = indices_short.Length; } if (IndexCount <= 0 && indices_int != null) { IndexCount = indices_int.Length; } finalized = false; }
        /// <summary>
        /// The name read from the stream is lower-cased and must equal true_name, or an exception
        /// is thrown.
        /// </summary>
        public MeshData3D(BinaryReader breader, bool bytemode, ref string true_name, bool UseGlobalArrays) : base(breader, bytemode, UseGlobalArrays) { name = name.ToLower(); if (name != true_name) { throw new Exception(string.Format("Renamed Mesh : {0} -> {1}", name, true_name)); } }
        public int AddMeshToDeviceManager(DeviceManager.DeviceManager DeviceManager) { return AddMeshToDeviceManager(DeviceManager, 1); }
        public int AddMeshToDeviceManager(DeviceManager.DeviceManager DeviceManager, int instancecount)
        {
            // Finalization runs only once; the finalized flag skips it on later calls.
            if (!finalized) { FinalizeMesh(false); }
            // Byte-loaded meshes use their stored counts and stored instance count, which
            // overrides the argument.
            int fvc = byteload_FacesCount; int vc = byteload_VertexCount;
            if (!byteload) { fvc = FacesCount; vc = VertexCount; }
            else { instancecount = byteload_instancecount; }
            // Only a count above one adds the second texture-coordinate element.
            bool instanced = instancecount > 1;
            VertexElement[] t = getFinalMeshVertexElements(instanced);
            if (!byteload) { CreateFinalByteArrays(instancecount, true); }
            int i = DeviceManager.MeshManager.CreateMesh(name, instancecount, fvc, vc, final_mesh_vertex_byte_size, t,
                FinalVertices, 0, FinalVerticesLength, FinalIndices_Short, FinalIndices_Int, 0, FinalIndicesLength);
            // Disposes this object after the mesh manager has been given the arrays and has
            // returned its handle.
            Dispose();
            return i;
        }
    }
}
