/*
 * Holds one vertex buffer, one index buffer and a vertex declaration built from caller-supplied
 * arrays, and issues indexed triangle-list draws from them. The static CurrentMesh records which
 * mesh was last bound to the device, so Prep can skip rebinding. Draw binds and draws in one call.
 * PrepForGroup followed by repeated RenderGroupItem or RenderInstancedItem calls binds once and
 * draws many times.
 */
using System;
using Base3DWrappers;
using MadMan3D.Definitions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Utilities;

namespace MadMan3D.Rendering.DeviceManager.MadMeshManager
{
    class MyMesh
    {
        int VertexCount;
        int FaceCount;
        VertexDeclaration VertexDeclaration;
        IndexBuffer IndexBuffer;
        VertexBuffer VertexBuffer;
        int Stride;

        /// <summary>
        /// Shared by all meshes; Prep compares against it to skip binding buffers that are already
        /// set on the device.
        /// </summary>
        public static MyMesh CurrentMesh = null;
        public MyMesh(int InstanceCount, int numFaces, int numVertices, int vertexStride, VertexElement[] VerticeFormat, GraphicsDevice device, Byte[] Vertices, int VerticesOffset, int VerticesLength, short[] Indices_Short, int[] Indices_Int, int IndicesOffset, int IndicesLength)
        {
            VertexCount = numVertices;
            FaceCount = numFaces;
            Stride = vertexStride;
            // Creation is attempted once; a format the device rejects throws to the caller.
            VertexDeclaration = new VertexDeclaration(vertexStride, VerticeFormat);

            // Capacity comes from the whole Vertices array divided by the stride, e.g. 960 bytes
            // at stride 32 gives 30 vertices, while only VerticesLength elements from
            // VerticesOffset are copied in.
            VertexBuffer = new VertexBuffer(device, VertexDeclaration, Vertices.Length / vertexStride, BufferUsage.WriteOnly);
            VertexBuffer.SetData<byte>(Vertices, VerticesOffset, VerticesLength);
            // A non-null short array selects 16-bit indices, otherwise the int array is used;
            // capacity is three indices per face per instance, e.g. 4 instances of 12 faces gives
            // 144 indices.
            if (Indices_Short != null)
            {
                IndexBuffer = new IndexBuffer(device, IndexElementSize.SixteenBits, InstanceCount * numFaces * 3, BufferUsage.WriteOnly);
                IndexBuffer.SetData<short>(Indices_Short, IndicesOffset, IndicesLength);
            }
            else
            {
                IndexBuffer = new IndexBuffer(device, IndexElementSize.ThirtyTwoBits, InstanceCount * numFaces * 3, BufferUsage.WriteOnly);
                IndexBuffer.SetData<int>(Indices_Int, IndicesOffset, IndicesLength);
            }
        }


        public void Dispose()
        {
            VertexBuffer.Dispose();
            IndexBuffer.Dispose();
        }


        private void Prep()
        {

            // Binding is skipped when this mesh is already current.
            if (CurrentMesh != this)
            {


                GraphicsDevice device = VertexDeclaration.GraphicsDevice;


                device.VertexDeclaration = VertexDeclaration;
                device.Indices = IndexBuffer;
                device.Vertices[0].SetSource(VertexBuffer, 0, Stride);


                CurrentMesh = this;

            }
        }
        public void PrepForGroup()
        {
            Prep();
        }
        /// <summary>
        /// Draws without binding, so PrepForGroup or Draw on this mesh must have run since any
        /// other mesh was bound.
        /// </summary>
        public void RenderGroupItem()
        {
            GraphicsDevice device = VertexDeclaration.GraphicsDevice;


            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, VertexCount, 0, FaceCount);

        }
        public void Draw()
        {

            Prep();
            GraphicsDevice device = VertexDeclaration.GraphicsDevice;


            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, VertexCount, 0, FaceCount);

        }


        /// <summary>
        /// Draws the first instance copies in one call, with vertex range and triangle count both
        /// scaled: instance 3 with 4 vertices and 2 faces draws 12 vertices as 6 triangles. Like
        /// RenderGroupItem, it expects this mesh to be bound already.
        /// </summary>
        internal void RenderInstancedItem(int instance)
        {
            GraphicsDevice device = VertexDeclaration.GraphicsDevice;


            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, instance * VertexCount, 0, instance * FaceCount);
        }
    }
}
