/*
 * Builds vertex and index data for a fixed set of primitive shapes, and turns that data into
 * device meshes held in a Mad3DCollection. CreateMeshData picks a generator from the MadPrimitives
 * value and supplies built-in default sizes. The primitive overload of CreateMesh wraps the
 * generated data in MeshData3D and hands it to the DeviceManager; the raw-buffer overload builds a
 * MyMesh itself and inserts it into this collection under a name. Every generator writes each
 * vertex into its own slot and fills the index array with 0, 1, 2 and so on, so mesh size is
 * limited by the range of short indices rather than by vertex reuse. The sphere, cylinder and cone
 * generators share the scratch points pt1 to pt4, the grid generator reads the static Grid
 * settings when it is called, and DisposalCheck frees unreferenced meshes that are not named in a
 * keep list.
 */
using System;
using System.Collections.Generic;
using Utilities;
using MadMan3D.Rendering.MadMesh3D;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using MadMan3D.Definitions.MadMesh;
using Vector3 = Base3DWrappers.Vector3Class;

namespace MadMan3D.Rendering.DeviceManager.MadMeshManager
{
    /// <summary>
    /// Stores MadMesh entries in the inherited collection and generates primitive geometry on
    /// request; the generated MeshData is plain arrays and is tied to a device only when one of the
    /// CreateMesh overloads runs.
    /// </summary>
    internal class MeshManager : Mad3DCollection
    {
        /// <summary>
        /// Grid layout settings are static, so they are shared by every MeshManager and read by
        /// CreateGridMesh only at the moment it runs; changing them alters Grid meshes created
        /// afterwards, not ones already built. Sizes are full extents centred on the origin, and a
        /// count of N gives N + 1 equal gaps.
        /// </summary>
        public static float Grid_x_size = 1;
        public static float Grid_y_size = 1;
        public static int Grid_columns = 10;
        public static int Grid_rows = 10;

        #region Members
        /// <summary>
        /// Scratch corners of the current quad for the sphere, cylinder and cone loops, overwritten
        /// on every slice iteration; the roles of each point vary between loops and are described
        /// where they are set.
        /// </summary>
        private Vector3 pt1 = Vector3.Create();
        private Vector3 pt2 = Vector3.Create();
        private Vector3 pt3 = Vector3.Create();
        private Vector3 pt4 = Vector3.Create();
        #endregion


        #region methods

        /// <summary>
        /// The directory is passed on to the base collection, and the "mom" extension is stored in
        /// the inherited FileExtension property.
        /// </summary>
        public MeshManager(string dir) : base(dir)
        {
            FileExtension = "mom";
        }

        /// <summary>
        /// Looks the entry up through the base collection and casts it to MadMesh; an entry of any
        /// other type raises InvalidCastException. Out-of-range behaviour is whatever GetObject
        /// does.
        /// </summary>
        public MyMesh this[int index]
        {
            get
            {
                return ((MadMesh)GetObject(index)).Mesh;
            }
        }

        /// <summary>
        /// Maps each primitive to its generator with fixed default sizes and names the data after
        /// the enum value, for example "Sphere". Sizes here are full extents, except ScreenPlane,
        /// whose width and height act as half extents.
        /// </summary>
        public MeshData CreateMeshData(DeviceManager DeviceManager, MadPrimitives Primitive)
        {
            switch (Primitive)
            {
                case MadPrimitives.Box:
                    {
                        // A 1 × 1 × 1 cube centred on the origin, so its corners lie at ±0.5 on
                        // every axis.
                        return CreateBoxMesh(DeviceManager, Primitive.ToString(), 1, 1, 1);
                    }
                case MadPrimitives.Cone:
                    {
                        // Radius 1, length 1, 20 slices and 20 stacks give 2 × 20 × 20 quads, so
                        // 4800 vertices.
                        return CreateConeMesh(DeviceManager, Primitive.ToString(), 1, 1, 20, 20);
                    }
                case MadPrimitives.Sphere:
                    {
                        // A radius of 1 makes each position-derived normal unit length; 20 × 20
                        // quads give 2400 vertices.
                        return CreateSphereMesh(DeviceManager, Primitive.ToString(), 1, 20, 20);
                    }
                case MadPrimitives.Cylinder:
                    {
                        // Radius 1, length 1, with 20 slices and 20 stacks for the side and for
                        // each cap, giving 7200 vertices.
                        return CreateCylinderMesh(DeviceManager, Primitive.ToString(), 1, 1, 20, 20);
                    }
                case MadPrimitives.Plane:
                    {
                        return CreatePlaneMesh(DeviceManager, Primitive.ToString(), 1, 1);
                    }
                case MadPrimitives.InstancedPlane:
                    {
                        return CreateInstancedPlaneMesh(DeviceManager, Primitive.ToString(), 1, 1);
                    }
                case MadPrimitives.ScreenTriangle:
                    {
                        return CreateScreenTriangleMesh(DeviceManager, Primitive.ToString());
                    }
                case MadPrimitives.ScreenPlane:
                    {
                        // Complexity 10 gives 11 × 11 cells and 726 vertices spanning x and y from
                        // -1.2 to 1.0.
                        return CreateScreenPlaneMesh(DeviceManager, Primitive.ToString(), 1, 1, 10);
                    }
                case MadPrimitives.Grid:
                    {
                        // No sizes are passed; the grid takes its layout from the static Grid
                        // fields.
                        return CreateGridMesh(DeviceManager, Primitive.ToString());
                    }

                // Any enum value without a case, including values added to MadPrimitives later,
                // ends here and throws.
                default:
                    throw new Exception("Undefined Mesh Primitive " + Primitive.ToString());
            }
        }

        /// <summary>
        /// Builds the primitive's data, wraps it in MeshData3D and registers it with the
        /// DeviceManager, returning the integer AddMeshToDeviceManager gives back.
        /// </summary>
        public int CreateMesh(DeviceManager DeviceManager, MadPrimitives Primitive, int MaxInstancedCount)
        {
            // The device check comes before any geometry is built, so nothing is generated when no
            // device is present.
            if (_device == null)
            {
                throw new DeviceLostException();
            }

            MeshData data = CreateMeshData(DeviceManager, Primitive);

            MeshData3D data3D = new MeshData3D(data);

            // Only InstancedPlane passes MaxInstancedCount on; for all other primitives the
            // argument has no effect.
            if (Primitive == MadPrimitives.InstancedPlane)
            {
                return data3D.AddMeshToDeviceManager(DeviceManager, MaxInstancedCount);

            }
            else
            {
                return data3D.AddMeshToDeviceManager(DeviceManager);
            }


        }

        /// <summary>
        /// Builds a box centred on the origin, with each face as two triangles of its own six
        /// vertices, so the normals and texture coordinates stay flat per face.
        /// </summary>
        public MeshData CreateBoxMesh(DeviceManager DeviceManager, string name, float Width, float Height, float Depth)
        {
            MeshData data = new MeshData();
            data.name = name;

            // Half extents: with Width 2, xs is 1 and the box spans x from -1 to 1.
            float xs = Width / 2;

            float ys = Height / 2;

            float zs = Depth / 2;

            // 36 = 6 faces × 2 triangles × 3 vertices; the index array has the same length because
            // indices are 0 to 35 in order.
            data.vertices = new VertexData[36];
            data.indices_short = new short[36];

            // i is a short, so it can be stored directly as the index of the vertex it writes.
            short i = 0;

            // Front quad
            data.vertices[i] = VertexData.GetVertexData();
            // This face lies on z = -zs and faces -z. Its triangles are (top-left, bottom-right,
            // bottom-left) and (top-left, top-right, bottom-right). Texture v is 0 at +ys and 1 at
            // -ys, so v grows downward on every face.
            data.vertices[i].position.SetValue(-xs, +ys, -zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(0, 0);
            data.vertices[i].normal.SetValue(0, 0, -1);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(+xs, -ys, -zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(1, 1);
            data.vertices[i].normal.SetValue(0, 0, -1);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(-xs, -ys, -zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(0, 1);
            data.vertices[i].normal.SetValue(0, 0, -1);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(-xs, +ys, -zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(0, 0);
            data.vertices[i].normal.SetValue(0, 0, -1);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(+xs, +ys, -zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(1, 0);
            data.vertices[i].normal.SetValue(0, 0, -1);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(+xs, -ys, -zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(1, 1);
            data.vertices[i].normal.SetValue(0, 0, -1);

            // Back quad
            i++;
            data.vertices[i] = VertexData.GetVertexData();
            // On z = +zs, facing +z. The first triangle is (bottom-left, bottom-right, top-left)
            // and the second is (bottom-right, top-right, top-left).
            data.vertices[i].position.SetValue(-xs, -ys, +zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(0, 1);
            data.vertices[i].normal.SetValue(0, 0, 1);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(+xs, -ys, +zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(1, 1);
            data.vertices[i].normal.SetValue(0, 0, 1);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(-xs, +ys, +zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(0, 0);
            data.vertices[i].normal.SetValue(0, 0, 1);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(+xs, -ys, +zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(1, 1);
            data.vertices[i].normal.SetValue(0, 0, 1);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(+xs, +ys, +zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(1, 0);
            data.vertices[i].normal.SetValue(0, 0, 1);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(-xs, +ys, +zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(0, 0);
            data.vertices[i].normal.SetValue(0, 0, 1);

            // Left quad
            i++;
            data.vertices[i] = VertexData.GetVertexData();
            // On x = -xs, facing -x. u runs from 0 at -zs to 1 at +zs.
            data.vertices[i].position.SetValue(-xs, -ys, -zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(0, 1);
            data.vertices[i].normal.SetValue(-1, 0, 0);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(-xs, -ys, +zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(1, 1);
            data.vertices[i].normal.SetValue(-1, 0, 0);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(-xs, +ys, -zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(0, 0);
            data.vertices[i].normal.SetValue(-1, 0, 0);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(-xs, -ys, +zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(1, 1);
            data.vertices[i].normal.SetValue(-1, 0, 0);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(-xs, +ys, +zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(1, 0);
            data.vertices[i].normal.SetValue(-1, 0, 0);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(-xs, +ys, -zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(0, 0);
            data.vertices[i].normal.SetValue(-1, 0, 0);

            // Right quad
            i++;
            data.vertices[i] = VertexData.GetVertexData();
            // On x = +xs, facing +x. u runs from 0 at -zs to 1 at +zs, as on the left face.
            data.vertices[i].position.SetValue(+xs, +ys, -zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(0, 0);
            data.vertices[i].normal.SetValue(1, 0, 0);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(+xs, -ys, +zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(1, 1);
            data.vertices[i].normal.SetValue(1, 0, 0);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(+xs, -ys, -zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(0, 1);
            data.vertices[i].normal.SetValue(1, 0, 0);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(+xs, +ys, -zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(0, 0);
            data.vertices[i].normal.SetValue(1, 0, 0);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(+xs, +ys, +zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(1, 0);
            data.vertices[i].normal.SetValue(1, 0, 0);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(+xs, -ys, +zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(1, 1);
            data.vertices[i].normal.SetValue(1, 0, 0);

            // Top quad
            i++;
            data.vertices[i] = VertexData.GetVertexData();
            // This block lies on the plane y = -ys and faces -y. u runs from 0 at +xs to 1 at -xs,
            // and v from 0 at -zs to 1 at +zs.
            data.vertices[i].position.SetValue(+xs, -ys, -zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(0, 0);
            data.vertices[i].normal.SetValue(0, -1, 0);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(-xs, -ys, +zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(1, 1);
            data.vertices[i].normal.SetValue(0, -1, 0);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(-xs, -ys, -zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(0, 1);
            data.vertices[i].normal.SetValue(0, -1, 0);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(+xs, -ys, -zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(0, 0);
            data.vertices[i].normal.SetValue(0, -1, 0);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(+xs, -ys, +zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(1, 0);
            data.vertices[i].normal.SetValue(0, -1, 0);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(-xs, -ys, +zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(1, 1);
            data.vertices[i].normal.SetValue(0, -1, 0);

            // Bottom quad
            i++;
            data.vertices[i] = VertexData.GetVertexData();
            // This block lies on the plane y = +ys and faces +y, with v 0 at -zs and 1 at +zs.
            data.vertices[i].position.SetValue(-xs, +ys, -zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(0, 1);
            data.vertices[i].normal.SetValue(0, 1, 0);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(-xs, +ys, +zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(1, 1);
            data.vertices[i].normal.SetValue(0, 1, 0);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(+xs, +ys, -zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(0, 0);
            data.vertices[i].normal.SetValue(0, 1, 0);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(-xs, +ys, +zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(1, 1);
            data.vertices[i].normal.SetValue(0, 1, 0);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(+xs, +ys, +zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(1, 0);
            data.vertices[i].normal.SetValue(0, 1, 0);

            i++;
            data.vertices[i] = VertexData.GetVertexData();
            data.vertices[i].position.SetValue(+xs, +ys, -zs);
            data.indices_short[i] = i;
            data.vertices[i].texCoords.SetValue(0, 0);
            data.vertices[i].normal.SetValue(0, 1, 0);

            // The data is only in memory at this point; a device mesh is created when the caller
            // passes it on, as CreateMesh does through MeshData3D.
            return data;
        }

        /// <summary>
        /// Builds a closed cylinder along the z axis, centred on the origin. It has three sections
        /// in order: the side wall, a cap at +length/2 and a cap at -length/2. Each section is
        /// stacks × slices quads of six vertices.
        /// </summary>
        public MeshData CreateCylinderMesh(DeviceManager DeviceManager, string name, float radius, float length, int slices, int stacks)
        {
            MeshData data = new MeshData();
            data.name = name;

            // Three sections × stacks × slices × 6 vertices, for example 7200 with 20 slices and
            // 20 stacks. Indices are cast to short, so stacks × slices must stay at or below 1820
            // to keep every index within 32767.
            data.vertices = new VertexData[6 * slices * stacks * 3];
            data.indices_short = new short[6 * slices * stacks * 3];

            int k = 0;

            // zs is the running upper edge of the current stack, and ds is the height of one
            // stack.
            float zs = -length / 2;
            float ds = length / stacks;

            // Angle covered by one slice, for example 18 degrees with 20 slices; phi runs from 0
            // to a full turn in each ring.
            float dpsi = 2 * FloatMath.PI / slices;


            // Both ring radii stay equal to radius in the side loop, which gives straight walls;
            // the cone uses the same loop shape with r2 growing instead.
            float r2 = radius;

            for (int i = 0; i < stacks; i++)
            {
                // z keeps the lower edge before zs advances. With length 1 and 20 stacks, the
                // first stack runs from z = -0.5 to zs = -0.45.
                float z = zs;

                zs += ds;

                float r1 = r2;
                r2 = radius;
                float phi2 = 0;

                for (int j = 0; j < slices; j++)
                {
                    float phi1 = phi2;

                    phi2 += dpsi;

                    // pt1 and pt3 lie on the upper ring at phi2 and phi1, and pt2 and pt4 on the
                    // lower ring. x = r·sin(phi) and y = r·cos(phi), so phi = 0 points along +y.
                    pt1.SetValue(r2 * FloatMath.Sin(phi2), r2 * FloatMath.Cos(phi2), zs);
                    pt3.SetValue(r2 * FloatMath.Sin(phi1), r2 * FloatMath.Cos(phi1), zs);

                    pt2.SetValue(r1 * FloatMath.Sin(phi2), r1 * FloatMath.Cos(phi2), z);
                    pt4.SetValue(r1 * FloatMath.Sin(phi1), r1 * FloatMath.Cos(phi1), z);

                    // Each quad becomes the triangles (pt1, pt2, pt3) and (pt3, pt2, pt4), which
                    // share the diagonal pt2–pt3.
                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt1);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    // The normal copies the vertex position, including its z component.
                    data.vertices[k].normal.SetValue(data.vertices[k].position);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt2);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(data.vertices[k].position);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt3);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(data.vertices[k].position);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt3);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(data.vertices[k].position);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt2);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(data.vertices[k].position);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt4);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(data.vertices[k].position);
                    data.indices_short[k] = (short)k;
                    k++;
                }
            }


            // Top cap: a disc at z = +length/2 cut into stacks concentric rings. ds now steps the
            // radius rather than the height.
            zs = length / 2;
            ds = radius / stacks;
            dpsi = 2 * FloatMath.PI / slices;

            r2 = 0;


            for (int i = 0; i < stacks; i++)
            {

                // z is set equal to zs, so the inner and outer rings lie in the same plane. With
                // radius 1 and 20 stacks, the first ring runs from r1 = 0 to r2 = 0.05.
                float z = zs;

                float r1 = r2;
                r2 += ds;
                float phi2 = 0;

                for (int j = 0; j < slices; j++)
                {
                    float phi1 = phi2;

                    phi2 += dpsi;

                    // In the caps, pt1 and pt2 lie on the outer ring at phi2 and phi1, and pt3 and
                    // pt4 on the inner ring. This pairing differs from the side loop.
                    pt1.SetValue(r2 * FloatMath.Sin(phi2), r2 * FloatMath.Cos(phi2), zs);
                    pt2.SetValue(r2 * FloatMath.Sin(phi1), r2 * FloatMath.Cos(phi1), zs);

                    pt3.SetValue(r1 * FloatMath.Sin(phi2), r1 * FloatMath.Cos(phi2), z);
                    pt4.SetValue(r1 * FloatMath.Sin(phi1), r1 * FloatMath.Cos(phi1), z);

                    // In the first ring r1 is 0, so pt3 and pt4 both sit at the disc centre and
                    // the second triangle of each quad has zero area.
                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt1);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    // Cap vertices all get the fixed axis normal +z instead of a position-derived
                    // one.
                    data.vertices[k].normal.SetValue(0, 0, +1);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt2);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(0, 0, +1);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt3);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(0, 0, +1);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt3);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(0, 0, +1);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt2);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(0, 0, +1);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt4);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(0, 0, +1);
                    data.indices_short[k] = (short)k;
                    k++;
                }
            }

            // Bottom cap: the same rings as the top cap, placed at z = -length/2.
            zs = -length / 2;
            ds = radius / stacks;
            dpsi = 2 * FloatMath.PI / slices;


            r2 = 0;


            for (int i = 0; i < stacks; i++)
            {

                float z = zs;

                float r1 = r2;
                r2 += ds;
                float phi2 = 0;

                for (int j = 0; j < slices; j++)
                {
                    float phi1 = phi2;

                    phi2 += dpsi;

                    pt1.SetValue(r2 * FloatMath.Sin(phi2), r2 * FloatMath.Cos(phi2), zs);
                    pt2.SetValue(r2 * FloatMath.Sin(phi1), r2 * FloatMath.Cos(phi1), zs);

                    pt3.SetValue(r1 * FloatMath.Sin(phi2), r1 * FloatMath.Cos(phi2), z);
                    pt4.SetValue(r1 * FloatMath.Sin(phi1), r1 * FloatMath.Cos(phi1), z);

                    // The vertex order is reversed relative to the top cap, (pt3, pt2, pt1) then
                    // (pt4, pt2, pt3), so the winding flips for a face looking along -z, which
                    // matches the -z normal.
                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt3);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(0, 0, -1);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt2);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(0, 0, -1);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt1);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(0, 0, -1);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt4);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(0, 0, -1);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt2);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(0, 0, -1);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt3);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(0, 0, -1);
                    data.indices_short[k] = (short)k;
                    k++;
                }
            }



            // k now equals 18 × slices × stacks, so every slot of both arrays has been written.
            return data;
        }

        /// <summary>
        /// Builds a MyMesh directly from caller-supplied buffers on the current device and stores
        /// it in this collection under name. Unlike the primitive overload, nothing goes through
        /// DeviceManager, and the return value is the one InsertObject gives.
        /// </summary>
        public int CreateMesh(string name, int InstanceCount, int numFaces, int numVertices, int vertexStride, VertexElement[] VerticeFormat,
                    byte[] Vertices, int VerticesOffset, int VerticesLength, short[] Indices_Short, int[] Indices_Int, int IndicesOffset, int IndicesLength)
        {
            // Fails before the MyMesh is constructed, so nothing is inserted into the collection
            // when no device is present.
            if (_device == null)
            {
                throw new DeviceLostException();
            }

            MyMesh mesh = new MyMesh(InstanceCount, numFaces, numVertices, vertexStride, VerticeFormat, _device, Vertices, VerticesOffset, VerticesLength, Indices_Short, Indices_Int, IndicesOffset, IndicesLength);

            return InsertObject(new MadMesh(name, mesh));
        }

        /// <summary>
        /// Builds a sphere centred on the origin with its poles on the y axis. It is stacks
        /// latitude bands from the pole at -radius up to +radius, each split into slices quads.
        /// </summary>
        public MeshData CreateSphereMesh(DeviceManager DeviceManager, string name, float radius, int slices, int stacks)
        {
            MeshData data = new MeshData();
            data.name = name;

            // Six vertices per quad and no caps, so 2400 for 20 × 20. Indices stay within short
            // range while slices × stacks is at most 5461.
            data.vertices = new VertexData[6 * slices * stacks];
            data.indices_short = new short[6 * slices * stacks];

            int k = 0;

            // psi is the latitude, starting at the south pole. y2 = -radius and r2 = 0 below
            // describe that pole as the first ring.
            float psi = -FloatMath.PI / 2;

            float dpsi = FloatMath.PI / stacks;
            float dphi = 2 * FloatMath.PI / slices;


            float y2 = -radius;
            float r2 = 0;



            for (int i = 0; i < stacks; i++)
            {

                // psi advances before the new ring is computed, so the first band spans the pole
                // to -π/2 + dpsi. With 20 stacks, dpsi is 9 degrees and the first ring sits at -81
                // degrees, where y2 ≈ -0.988·radius and r2 ≈ 0.156·radius.
                psi += dpsi;

                float y1 = y2;
                y2 = radius * FloatMath.Sin(psi);

                float r1 = r2;
                r2 = radius * FloatMath.Cos(psi);



                float phi2 = 0;

                for (int j = 0; j < slices; j++)
                {

                    float phi1 = phi2;

                    phi2 += dphi;

                    // Rings lie in the x–z plane, with x = r·sin(phi) and z = r·cos(phi). pt1 and
                    // pt2 are on the upper ring at phi2 and phi1, and pt3 and pt4 on the lower
                    // ring.
                    pt1.SetValue(r2 * FloatMath.Sin(phi2), y2, r2 * FloatMath.Cos(phi2));
                    pt2.SetValue(r2 * FloatMath.Sin(phi1), y2, r2 * FloatMath.Cos(phi1));

                    pt3.SetValue(r1 * FloatMath.Sin(phi2), y1, r1 * FloatMath.Cos(phi2));
                    pt4.SetValue(r1 * FloatMath.Sin(phi1), y1, r1 * FloatMath.Cos(phi1));

                    // Same triangle pair as the cylinder side. In the first band pt3 and pt4
                    // coincide at the pole; in the last band r2 is cos(π/2), which is close to 0,
                    // so pt1 and pt2 nearly coincide.
                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt1);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    // Position-derived normals have length radius, so they are unit length only
                    // for radius 1, which is the size CreateMeshData uses.
                    data.vertices[k].normal.SetValue(data.vertices[k].position);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt2);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(data.vertices[k].position);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt3);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(data.vertices[k].position);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt3);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(data.vertices[k].position);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt2);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(data.vertices[k].position);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt4);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(data.vertices[k].position);
                    data.indices_short[k] = (short)k;
                    k++;
                }

            }
            return data;
        }

        /// <summary>
        /// A flat rectangle of full size x_size × y_size in the z = 0 plane, facing +z. The
        /// defaults 1 × 1 put its corners at ±0.5.
        /// </summary>
        public MeshData CreatePlaneMesh(DeviceManager DeviceManager, string name, float x_size, float y_size)
        {
            MeshData data = new MeshData();
            data.name = name;

            float xs = x_size / 2;

            float ys = y_size / 2;

            data.vertices = new VertexData[6];
            data.indices_short = new short[6];

            // The triangles are (bottom-left, bottom-right, top-left) and (bottom-right,
            // top-right, top-left). Texture v is 0 at +ys, as on the box.
            data.vertices[0] = VertexData.GetVertexData();
            data.vertices[0].position.SetValue(-xs, -ys, 0);
            data.indices_short[0] = 0;
            data.vertices[0].texCoords.SetValue(0, 1);
            data.vertices[0].normal.SetValue(0, 0, 1);

            data.vertices[1] = VertexData.GetVertexData();
            data.vertices[1].position.SetValue(+xs, -ys, 0);
            data.indices_short[1] = 1;
            data.vertices[1].texCoords.SetValue(1, 1);
            data.vertices[1].normal.SetValue(0, 0, 1);

            data.vertices[2] = VertexData.GetVertexData();
            data.vertices[2].position.SetValue(-xs, +ys, 0);
            data.indices_short[2] = 2;
            data.vertices[2].texCoords.SetValue(0, 0);
            data.vertices[2].normal.SetValue(0, 0, 1);

            data.vertices[3] = VertexData.GetVertexData();
            data.vertices[3].position.SetValue(+xs, -ys, 0);
            data.indices_short[3] = 3;
            data.vertices[3].texCoords.SetValue(1, 1);
            data.vertices[3].normal.SetValue(0, 0, 1);

            data.vertices[4] = VertexData.GetVertexData();
            data.vertices[4].position.SetValue(+xs, +ys, 0);
            data.indices_short[4] = 4;
            data.vertices[4].texCoords.SetValue(1, 0);
            data.vertices[4].normal.SetValue(0, 0, 1);

            data.vertices[5] = VertexData.GetVertexData();
            data.vertices[5].position.SetValue(-xs, +ys, 0);
            data.indices_short[5] = 5;
            data.vertices[5].texCoords.SetValue(0, 0);
            data.vertices[5].normal.SetValue(0, 0, 1);

            return data;
        }

        /// <summary>
        /// Builds a line grid in the z = 0 plane from the static Grid fields. Each line is three
        /// vertices, its start, its end and its start again, which forms a zero-area triangle lying
        /// along the line.
        /// </summary>
        public MeshData CreateGridMesh(DeviceManager DeviceManager, string name)
        {
            MeshData data = new MeshData();
            data.name = name;

            float xs = Grid_x_size / 2;

            float ys = Grid_y_size / 2;

            // Lists are used because the number of lines comes out of the float loops below and is
            // not counted in advance.
            List<short> indices = new List<short>();
            List<VertexData> vertexData = new List<VertexData>();

            // Columns count the gaps between interior lines: with the defaults, 10 columns over
            // size 1 give a gap of 1/11.
            float x_gap = Grid_x_size / (Grid_columns + 1);

            short k = 0;

            // The loop starts at -size/2 and steps by x_gap. In exact arithmetic with the
            // defaults, that gives x = -0.5 + n/11 for n = 0 to 11, which is 12 vertical lines,
            // two more than Grid_columns.
            for (float xi = -Grid_x_size / 2; xi < Grid_x_size / 2 + x_gap; xi += x_gap)
            {
                // A vertical line runs from -Grid_y_size/2 to +Grid_y_size/2 and then repeats its
                // bottom point.
                vertexData.Add(VertexData.GetVertexData());
                vertexData[k].position.SetValue(xi, -Grid_y_size / 2, 0);
                vertexData[k].texCoords.SetValue(0, 0);
                vertexData[k].normal.SetValue(0, 0, 1);
                indices.Add(k);
                k++;

                vertexData.Add(VertexData.GetVertexData());
                vertexData[k].position.SetValue(xi, Grid_y_size / 2, 0);
                vertexData[k].texCoords.SetValue(0, 0);
                vertexData[k].normal.SetValue(0, 0, 1);
                indices.Add(k);
                k++;

                vertexData.Add(VertexData.GetVertexData());
                vertexData[k].position.SetValue(xi, -Grid_y_size / 2, 0);
                vertexData[k].texCoords.SetValue(0, 0);
                vertexData[k].normal.SetValue(0, 0, 1);
                indices.Add(k);
                k++;
                               
            }

            // Same rule along y: the defaults give a gap of 1/11 and 12 horizontal lines.
            float y_gap = Grid_y_size / (Grid_rows + 1);

            for (float yi = -Grid_y_size / 2; yi < Grid_y_size / 2 + y_gap; yi += y_gap)
            {
                // A horizontal line runs from the left edge to the right edge and then repeats its
                // left point.
                vertexData.Add(VertexData.GetVertexData());
                vertexData[k].position.SetValue(-Grid_x_size / 2, yi, 0);
                vertexData[k].texCoords.SetValue(0, 0);
                vertexData[k].normal.SetValue(0, 0, 1);
                indices.Add(k);
                k++;

                vertexData.Add(VertexData.GetVertexData());
                vertexData[k].position.SetValue(Grid_x_size / 2, yi, 0);
                vertexData[k].texCoords.SetValue(0, 0);
                vertexData[k].normal.SetValue(0, 0, 1);
                indices.Add(k);
                k++;

                vertexData.Add(VertexData.GetVertexData());
                vertexData[k].position.SetValue(-Grid_x_size / 2, yi, 0);
                vertexData[k].texCoords.SetValue(0, 0);
                vertexData[k].normal.SetValue(0, 0, 1);
                indices.Add(k);
                k++;
                
            }

            // With the defaults this gives 12 × 3 + 12 × 3 = 72 vertices. k is a short, so the
            // total must stay within 32767.
            data.vertices = vertexData.ToArray();
            data.indices_short = indices.ToArray();

            return data;
        }

        /// <summary>
        /// The same six-vertex quad as CreatePlaneMesh; it differs only in that CreateMesh
        /// registers it with a maximum instance count.
        /// </summary>
        internal MeshData CreateInstancedPlaneMesh(DeviceManager DeviceManager, string name, float x_size, int y_size)
        {
            MeshData data = new MeshData();
            data.name = name;

            float xs = x_size / 2;

            // The 2f divisor turns the int y_size into floating-point division, so a height of 1
            // gives a half extent of 0.5 rather than 0.
            float ys = y_size / 2f;

            data.vertices = new VertexData[6];
            data.indices_short = new short[6];

            data.vertices[0] = VertexData.GetVertexData();
            data.vertices[0].position.SetValue(-xs, -ys, 0);
            data.indices_short[0] = 0;
            data.vertices[0].texCoords.SetValue(0, 1);
            data.vertices[0].normal.SetValue(0, 0, 1);

            data.vertices[1] = VertexData.GetVertexData();
            data.vertices[1].position.SetValue(+xs, -ys, 0);
            data.indices_short[1] = 1;
            data.vertices[1].texCoords.SetValue(1, 1);
            data.vertices[1].normal.SetValue(0, 0, 1);

            data.vertices[2] = VertexData.GetVertexData();
            data.vertices[2].position.SetValue(-xs, +ys, 0);
            data.indices_short[2] = 2;
            data.vertices[2].texCoords.SetValue(0, 0);
            data.vertices[2].normal.SetValue(0, 0, 1);

            data.vertices[3] = VertexData.GetVertexData();
            data.vertices[3].position.SetValue(+xs, -ys, 0);
            data.indices_short[3] = 3;
            data.vertices[3].texCoords.SetValue(1, 1);
            data.vertices[3].normal.SetValue(0, 0, 1);

            data.vertices[4] = VertexData.GetVertexData();
            data.vertices[4].position.SetValue(+xs, +ys, 0);
            data.indices_short[4] = 4;
            data.vertices[4].texCoords.SetValue(1, 0);
            data.vertices[4].normal.SetValue(0, 0, 1);

            data.vertices[5] = VertexData.GetVertexData();
            data.vertices[5].position.SetValue(-xs, +ys, 0);
            data.indices_short[5] = 5;
            data.vertices[5].texCoords.SetValue(0, 0);
            data.vertices[5].normal.SetValue(0, 0, 1);

            return data;
        }

        /// <summary>
        /// Builds a cone along z with its apex at -length/2 and its base of the given radius at
        /// +length/2. It has two sections: the side, and a base cap facing +z.
        /// </summary>
        public MeshData CreateConeMesh(DeviceManager DeviceManager, string name, float radius, float length, int slices, int stacks)
        {
            MeshData data = new MeshData();
            data.name = name;

            // Two sections × stacks × slices × 6 vertices, which is 4800 for 20 × 20. Short
            // indices limit slices × stacks to 2730.
            data.vertices = new VertexData[6 * slices * stacks * 2];
            data.indices_short = new short[6 * slices * stacks * 2];

            int k = 0;

            float zs = -length / 2;
            float ds = length / stacks;

            float dpsi = 2 * FloatMath.PI / slices;


            // Starting r2 at 0 makes the first ring a single point, the apex.
            float r2 = 0;

            for (int i = 0; i < stacks; i++)
            {
                float z = zs;

                zs += ds;

                float r1 = r2;
                // The radius grows linearly with the stack's upper z: 0 at -length/2 and radius at
                // +length/2. With radius 1, length 1 and 20 stacks, the first upper ring has zs =
                // -0.45 and r2 = 0.05.
                r2 = radius * (length / 2 + zs) / length;
                float phi2 = 0;

                for (int j = 0; j < slices; j++)
                {
                    float phi1 = phi2;

                    phi2 += dpsi;

                    // Same corner roles as the cylinder side: pt1 and pt3 on the upper ring, pt2
                    // and pt4 on the lower one. In the first stack pt2 and pt4 both sit at the
                    // apex.
                    pt1.SetValue(r2 * FloatMath.Sin(phi2), r2 * FloatMath.Cos(phi2), zs);
                    pt3.SetValue(r2 * FloatMath.Sin(phi1), r2 * FloatMath.Cos(phi1), zs);

                    pt2.SetValue(r1 * FloatMath.Sin(phi2), r1 * FloatMath.Cos(phi2), z);
                    pt4.SetValue(r1 * FloatMath.Sin(phi1), r1 * FloatMath.Cos(phi1), z);

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt1);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    // As with the cylinder side, the normal copies the position, including z.
                    data.vertices[k].normal.SetValue(data.vertices[k].position);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt2);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(data.vertices[k].position);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt3);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(data.vertices[k].position);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt3);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(data.vertices[k].position);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt2);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(data.vertices[k].position);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt4);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(data.vertices[k].position);
                    data.indices_short[k] = (short)k;
                    k++;
                }
            }


            // Base cap: concentric rings at z = +length/2 from the centre out to radius, built
            // like the cylinder's top cap and facing +z.
            zs = length / 2;
            ds = radius / stacks;
            dpsi = 2 * FloatMath.PI / slices;

            r2 = 0;


            for (int i = 0; i < stacks; i++)
            {
                float z = zs;

                float r1 = r2;
                r2 += ds;
                float phi2 = 0;

                for (int j = 0; j < slices; j++)
                {
                    float phi1 = phi2;

                    phi2 += dpsi;

                    pt1.SetValue(r2 * FloatMath.Sin(phi2), r2 * FloatMath.Cos(phi2), zs);
                    pt2.SetValue(r2 * FloatMath.Sin(phi1), r2 * FloatMath.Cos(phi1), zs);

                    pt3.SetValue(r1 * FloatMath.Sin(phi2), r1 * FloatMath.Cos(phi2), z);
                    pt4.SetValue(r1 * FloatMath.Sin(phi1), r1 * FloatMath.Cos(phi1), z);

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt1);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(0, 0, 1);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt2);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(0, 0, 1);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt3);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(0, 0, 1);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt3);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(0, 0, 1);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt2);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(0, 0, 1);
                    data.indices_short[k] = (short)k;
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(pt4);
                    data.vertices[k].texCoords.SetValue(0, 0);
                    data.vertices[k].normal.SetValue(0, 0, 1);
                    data.indices_short[k] = (short)k;
                    k++;
                }
            }

            // k ends at 12 × slices × stacks, matching the array length.
            return data;
        }

        /// <summary>
        /// A single triangle whose corners are (-0.5, -0.5), (1.5, -0.5) and (-0.5, 1.5). Its long
        /// edge lies on x + y = 1 and passes through (0.5, 0.5), so the triangle exactly covers the
        /// square from -0.5 to 0.5 on both axes.
        /// </summary>
        public MeshData CreateScreenTriangleMesh(DeviceManager DeviceManager, string name)
        {
            MeshData data = new MeshData();
            data.name = name;

            // Half size of the covered square; the other corners are placed at three times this
            // value.
            float x = 0.5f;

            float y = 0.5f;

            data.vertices = new VertexData[3];
            data.indices_short = new short[3];

            data.vertices[0] = VertexData.GetVertexData();
            data.vertices[0].position.SetValue(-x, -y, 0);
            data.indices_short[0] = 0;
            // The corners take texture coordinates (0,1), (1,1) and (0,0). By linear
            // interpolation, u goes from 0 to 0.5 and v from 1 to 0.5 across the covered square.
            data.vertices[0].texCoords.SetValue(0, 1);
            data.vertices[0].normal.SetValue(0, 0, 1);

            data.vertices[1] = VertexData.GetVertexData();
            data.vertices[1].position.SetValue(3 * x, -y, 0);
            data.indices_short[1] = 1;
            data.vertices[1].texCoords.SetValue(1, 1);
            data.vertices[1].normal.SetValue(0, 0, 1);

            data.vertices[2] = VertexData.GetVertexData();
            data.vertices[2].position.SetValue(-x, 3 * y, 0);
            data.indices_short[2] = 2;
            data.vertices[2].texCoords.SetValue(0, 0);
            data.vertices[2].normal.SetValue(0, 0, 1);

            return data;
        }

        /// <summary>
        /// A tessellated rectangle in z = 0 made of (complexity + 1)² cells, each two triangles.
        /// Here width and height are half extents, unlike the full sizes CreatePlaneMesh takes.
        /// </summary>
        public MeshData CreateScreenPlaneMesh(DeviceManager DeviceManager, string name, float width, float height, int complexity)
        {
            MeshData data = new MeshData();
            data.name = name;

            // vec_num counts triangles, 2 per cell, and vertices_num is three per triangle.
            // Complexity 10 gives 242 triangles and 726 vertices. Short indices stay in range up
            // to a complexity of 72.
            int vec_num = 2 * (complexity + 1) * (complexity + 1);
            int vertices_num = vec_num * 3;
            data.vertices = new VertexData[vertices_num];
            data.indices_short = new short[vec_num * 3];

            int k = 0;
            // i selects the column and j the row, both running from 0 to complexity inclusive,
            // which is one more cell per axis than complexity.
            for (int i = 0; i <= complexity; i++)
            {
                
                for (int j = 0; j <= complexity; j++)
                {
                    // Because the lower edges use j - 1 and i - 1, cell 0 starts one step below
                    // -height. With width 1 and complexity 10 the step is 0.2: i = 0 spans x from
                    // -1.2 to -1.0, and i = 10 spans 0.8 to 1.0. Complexity 0 divides by zero in
                    // floating point and yields non-finite positions instead of an exception.
                    float y1 = -height + 2 * height * ((float)(j - 1) / (float)complexity);
                    float y2 = -height + 2 * height * ((float)(j) / (float)complexity);
                    float x1 = -width + 2 * width * ((float)(i - 1) / (float)complexity);
                    float x2 = -width + 2 * width * ((float)(i) / (float)complexity);

                    // The triangles are (x1,y1), (x1,y2), (x2,y2) and (x2,y2), (x2,y1), (x1,y1).
                    // Texture coordinates are left as GetVertexData returns them.
                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(x1, y1, 0);
                    data.vertices[k].normal.SetValue(0, 0, 1);
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(x1, y2, 0);
                    data.vertices[k].normal.SetValue(0, 0, 1);
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(x2, y2, 0);
                    data.vertices[k].normal.SetValue(0, 0, 1);
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(x2, y2, 0);
                    data.vertices[k].normal.SetValue(0, 0, 1);
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(x2, y1, 0);
                    data.vertices[k].normal.SetValue(0, 0, 1);
                    k++;

                    data.vertices[k] = VertexData.GetVertexData();
                    data.vertices[k].position.SetValue(x1, y1, 0);
                    data.vertices[k].normal.SetValue(0, 0, 1);
                    k++;
                }
            }

            // Indices are filled in one pass after the vertices, with the same 0, 1, 2 sequence
            // the other generators write inline.
            for (int i = 0; i < data.indices_short.Length; i++)
            {
                data.indices_short[i] = (short)i;
            }

            return data;
        }

        /// <summary>
        /// Frees each entry that no one references and whose name is not on the keep list.
        /// Keep_Meshes must hold lower-case names, because only the entry's name is lower-cased
        /// before the lookup.
        /// </summary>
        public void DisposalCheck(List<string> Keep_Meshes)
        {
            for (int i = 0; i < Mad3DList.Count; i++)
            {
                // The && chain short-circuits, so nothing happens unless the inherited
                // DisposeRefZero flag is set. A null slot is skipped before RefCount or Name is
                // read. A null Name, or a null Keep_Meshes list, throws only once the earlier
                // tests pass.
                if ((DisposeRefZero) && (Mad3DList[i] != null) && (Mad3DList[i].RefCount == 0) && (!Keep_Meshes.Contains(Mad3DList[i].Name.ToLower())))
                {
                    DisposeIndex(i);
                }
            }
        }

        #endregion
    }
}
