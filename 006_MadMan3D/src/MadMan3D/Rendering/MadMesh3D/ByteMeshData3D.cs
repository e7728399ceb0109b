/*
 * Loads a mesh from a binary reader through its base class and prepares it for the device manager.
 * The constructor reconciles the name stored in the file with the name it was loaded under. The
 * vertex-layout builder rebuilds the declaration from the mesh's feature flags and checks it
 * against the stored vertex size. AddMeshToDeviceManager then hands the vertices, both index
 * arrays and that layout to the mesh manager and returns the new mesh's index.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MadMan3D.Definitions.MadMesh;
using Microsoft.Xna.Framework.Graphics;
using MadMan3D.Definitions;

namespace MadMan3D.Rendering.MadMesh3D
{
    internal class ByteMeshData3D : ByteMesh
    {
        /// <summary>
        /// true_name is the name of the file as seen by the file system
        /// inside the file might be a different name
        /// its really just to make sure the names are lined up correctly
        /// </summary>
        
        public ByteMeshData3D(System.IO.BinaryReader breader,ref String true_name)
            : base(breader)
        {
            // The stored name is lowercased but true_name is not, so a true_name with capitals
            // never matches directly. If only the part after the last backslash matches, the full
            // true_name is adopted. A stored "tree" loaded as "models\tree" becomes "models\tree",
            // while a stored "rock" under that path throws.
            this.Name = this.Name.ToLower();
            if (this.Name != true_name)
            {
                String SubName=true_name;
                if(true_name.Contains("\\"))
                {
                    SubName= true_name.Substring(true_name.LastIndexOf("\\") + 1);
                }

                if (this.Name != SubName)
                {
                    throw new Exception("Renamed Mesh : " + this.Name + " -> " + true_name);
                }

                this.Name = true_name;
            }
        }

        /// <summary>
        /// Offsets add up field by field, and the total must equal VertexSize. For example, no
        /// instancing, a tangent, no colour, short bone indices and no blend meshes gives
        /// 12+12+8+16+8+16 = 72 bytes.
        /// </summary>
        private VertexElement[] getFinalMeshVertexElements(Boolean instanced)
        {
            List<VertexElement> Elements = new List<VertexElement>();

            short offset = 0;
            Elements.Add(new VertexElement(offset, VertexElementFormat.Vector3, VertexElementUsage.Position, 0));
            offset += 12;
            Elements.Add(new VertexElement(offset, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0));
            offset += 12;
            Elements.Add(new VertexElement(offset, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0));
            offset += 8;

            // Instanced meshes add a second texture coordinate right after the first, adding 8
            // bytes to every vertex.
            if (instanced == true)
            {
                //an extra texture coordinate is used for texture offsets
                Elements.Add(new VertexElement(offset, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 1));
                offset += 8;
            }

            if (HasTangent)
            {
                Elements.Add(new VertexElement(offset, VertexElementFormat.Vector4, VertexElementUsage.Tangent, 0));
                offset += 16;
            }

            if (HasColor)
            {
                Elements.Add(new VertexElement(offset, VertexElementFormat.Vector3, VertexElementUsage.Color, 0));
                offset += 12;
            }

            if (HasBoneWeights)
            {

                // Blend indices take four floats (16 bytes) or four shorts (8 bytes), depending on
                // MeshData.BlendIndexAsFloat. The 16-byte weight vector follows in both cases.
                if (MeshData.BlendIndexAsFloat)
                {
                    Elements.Add(new VertexElement(offset, VertexElementFormat.Vector4, VertexElementUsage.BlendIndices, 0));
                    offset += 16;
                }
                else
                {
                    Elements.Add(new VertexElement(offset, VertexElementFormat.Short4, VertexElementUsage.BlendIndices, 0));
                    offset += 8;
                }
                Elements.Add(new VertexElement(offset, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 0));//4 bone weights
                offset += 16;
            }

            //blend mesh positions
            for (int a = 0; a < BlendMeshCount; a++)
            {
                // Each blend mesh adds another Position element after all other fields, with usage
                // index 1, 2 and so on.
                Elements.Add(new VertexElement(offset, VertexElementFormat.Vector3, VertexElementUsage.Position, (byte)(a + 1)));
                offset += 12;
            }
            if (VertexSize != offset)
            {
                throw new Exception("ByteMesh3d : vertex size doesn't line up");
            }

            return Elements.ToArray();
        }

        /// <summary>
        /// instancecount must equal the mesh's InstanceCount, and more than one switches on the
        /// instanced layout. The index count assumes triangles: 2 instances of 100 faces give 600
        /// indices.
        /// </summary>
        public int AddMeshToDeviceManager(DeviceManager.DeviceManager DeviceManager,int instancecount)
        {
            if (instancecount != InstanceCount)
            {
                throw new Exception("byteMesh3D : instance count mismatch");
            }

            Int32 MeshIndex = DeviceManager.MeshManager.CreateMesh(
                Name,
                instancecount,
                FacesCount,
                VertexCount,
                VertexSize,
                getFinalMeshVertexElements(instancecount > 1),
                FinalVertices,//dont dispose this, XNA will release it when its finished
                0,//begin uploading vertices at index..
                FinalVerticesLength,//number of vertices to upload from final array
                FinalIndices_Short,
                FinalIndices_Int,
                0,
                instancecount * FacesCount * 3);
            return MeshIndex;
        }
    }
}
