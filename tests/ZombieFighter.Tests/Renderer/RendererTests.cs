/*
 * Tests three renderer pieces on their own: a primitive box written to a byte mesh file and read
 * back, a shader description written and reread, and a camera's view-projection. The byte-file
 * test needs a real graphics device, so it builds a MonoGame Game and device and installs a
 * process-wide DeviceManager on MadRendererBase. That DeviceManager reads plain files under a
 * temporary folder, and the test clears it again before the game is disposed. Tests in the
 * GraphicsDevice collection run one at a time because that static and the device are shared across
 * the process.
 */
using System;
using System.IO;
using Base3DWrappers;
using MadMan3D.Definitions.MadCamera;
using MadMan3D.Definitions.MadMesh;
using MadMan3D.Definitions.MadShaders;
using MadMan3D.Rendering;
using MadMan3D.Rendering.MadMesh3D;
using Microsoft.Xna.Framework;
using Xunit;

namespace ZombieFighter.Tests.Renderer
{
    /// <summary>
    /// Marker for the GraphicsDevice collection; with parallel runs off, tests that create a device
    /// or set MadRendererBase.DeviceManager cannot overlap.
    /// </summary>
    [CollectionDefinition("GraphicsDevice", DisableParallelization = true)]
    public class GraphicsDeviceCollection
    {
    }

    [Collection("GraphicsDevice")]
    public class RendererTests
    {
        /// <summary>
        /// Reads content straight from a folder.
        /// </summary>
        class FolderLoader : BinaryContentLoaderInterface
        {
            public string RootDirectory { get; set; }
            /// <summary>
            /// Opens the path exactly as given, with no RootDirectory prefix; the returned reader
            /// owns the file stream.
            /// </summary>
            public BinaryReader LoadContent(string filename) { return new BinaryReader(File.OpenRead(filename)); }
            /// <summary>
            /// Typed loading throws, so any path through the device manager that asks for it fails
            /// the test.
            /// </summary>
            public T Load<T>(string filename) { throw new NotSupportedException(); }
            public bool FileIsValid(string Filename) { return File.Exists(Filename); }
            public bool MeshByteLoad { get { return true; } }
        }

        [Fact]
        public void PrimitiveByteFileLoadsBackWithTheBuiltVertices()
        {
            // A uniquely named root per run, so two runs never share mesh or texture folders.
            string Root = Path.Combine(Path.GetTempPath(), "renderer-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(Root, "Meshes"));
            Directory.CreateDirectory(Path.Combine(Root, "Textures", "Fur"));
            using (Game Game = new Game())
            {
                GraphicsDeviceManager Graphics = new GraphicsDeviceManager(Game);
                ((IGraphicsDeviceManager)Graphics).CreateDevice();
                // Every later mesh call in this test reaches the device through this static.
                MadRendererBase.DeviceManager = new MadMan3D.Rendering.DeviceManager.DeviceManager(Graphics.GraphicsDevice, new FolderLoader { RootDirectory = Root }, false);

                // Writes the box to a byte file and returns the file's path.
                string File = new TestRenderer().CreatePrimitiveByteFile(MadPrimitives.Box, false);
                // Builds the same box directly; its vertices are the reference the file's contents
                // are checked against.
                MeshData Built = MadRendererBase.DeviceManager.MeshManager.CreateMeshData(MadRendererBase.DeviceManager, MadPrimitives.Box);
                string Name = "primitives\\box";
                ByteMeshData3D Read;
                using (BinaryReader Reader = new BinaryReader(System.IO.File.OpenRead(File)))
                    Read = new ByteMeshData3D(Reader, ref Name);

                // The box is stored for instancing: 48 copies of 36 vertices, each with its instance number.
                Assert.Equal(48, Read.InstanceCount);
                Assert.Equal(36, Read.VertexCount);
                // Within each 40-byte vertex, position Y is at byte 4, normal Z at 20, texture X
                // at 24 and the instance number at 32.
                Assert.Equal(40, Read.VertexSize);
                foreach (int Instance in new[] { 0, 47 })
                    for (int v = 0; v < 36; v++)
                    {
                        // Byte offset of vertex v in copy Instance; for example, Instance 47 and v
                        // 35 give (47*36+35)*40 = 1727*40 = 69080.
                        int At = (Instance * 36 + v) * Read.VertexSize;
                        Assert.Equal(Built.vertices[v].position.Y, BitConverter.ToSingle(Read.FinalVertices, At + 4));
                        Assert.Equal(Built.vertices[v].normal.Z, BitConverter.ToSingle(Read.FinalVertices, At + 20));
                        Assert.Equal(Built.vertices[v].texCoords.X, BitConverter.ToSingle(Read.FinalVertices, At + 24));
                        // The instance number is stored as a float, so copy 47 reads back as 47.0.
                        Assert.Equal(Instance, BitConverter.ToSingle(Read.FinalVertices, At + 32));
                    }
                // Indices run straight through all copies, so the last one, 1727, points at the
                // last copy's last vertex.
                Assert.Equal(47 * 36 + 35, Read.FinalIndices_Short[47 * 36 + 35]);
                // A non-negative result means the 48-instance mesh was added to the device
                // manager.
                Assert.True(Read.AddMeshToDeviceManager(MadRendererBase.DeviceManager, 48) >= 0);
                MadRendererBase.DeviceManager = null;
            }
            Directory.Delete(Root, true);
        }

        [Fact]
        public void ShaderInfoWrittenAndReadBackIsEqual()
        {
            ShaderInfo Shader = new ShaderInfo();
            Shader.Effect = StandardShaders.Textured_Colored_Lit;
            Shader.MeshName = "rock";
            Shader.AnimatedTextureName = "vol_icon";
            Shader.AlphaSort = DrawOrder.AlphaBlended_Sorted;
            Shader.CullMode = CullMode.None;
            Shader.ZBuffer = ZBuffer.Read;
            Shader.Bones = new MatrixClass[3];
            Shader.AlphaBlend = true;
            Shader.MaterialStruct.Diffuse.SetAs_Red();
            Shader.MaterialStruct.Emissive = 2;
            Shader.AlphaTest = 0.5f;
            Shader.WarpBrightness = 3;
            Shader.Font_LowerOffset = 0.25f;

            // Write, read, then write again; equal bytes show that Read consumes exactly the
            // fields Write emits, in the same order.
            MemoryStream First = new MemoryStream();
            Shader.Write(new BinaryWriter(First));
            First.Position = 0;
            ShaderInfo Read = new ShaderInfo(new BinaryReader(First));
            MemoryStream Second = new MemoryStream();
            Read.Write(new BinaryWriter(Second));

            Assert.Equal(First.ToArray(), Second.ToArray());
            Assert.Equal("vol_icon", Read.AnimatedTextureName);
            // A texture name that was never set comes back as null, not as an empty string.
            Assert.Null(Read.BaseTextureName);
            // The bone count survives the round trip even though its three entries were left null.
            Assert.Equal(3, Read.Bones.Length);
            Assert.Equal(DrawOrder.AlphaBlended_Sorted, Read.AlphaSort);
        }

        [Fact]
        public void FinalizioPlacesPointsWhereTheCameraSeesThem()
        {
            CameraInfo Camera = new CameraInfo();
            Camera.SetPosition(0, 0, 10);
            Camera.FOV = MathHelper.PiOver2;
            Camera.SetTarget(0, 0, 0);
            Camera.AspectRatio = 2;
            Camera.ZFarPlane = 30;
            Camera.ZNearPlane = 0.1f;
            // Builds the camera's matrices from the settings above; RenderCameraManager then reads
            // the view-projection from it.
            Camera.Finalizio();
            Matrix ViewProjection = new RenderCameraManager(Camera).ViewProjection.BaseMatrix;

            // The camera is 10 units from the origin, and a 90 degree FOV gives a half height of
            // 10*tan(45°) = 10 there; an aspect ratio of 2 gives a half width of 20.
            Vector4 Target = Vector4.Transform(new Vector4(0, 0, 0, 1), ViewProjection);
            Vector4 Right = Vector4.Transform(new Vector4(10, 0, 0, 1), ViewProjection);
            Vector4 Up = Vector4.Transform(new Vector4(0, 5, 0, 1), ViewProjection);
            Vector4 Far = Vector4.Transform(new Vector4(0, 0, -20, 1), ViewProjection);
            Assert.Equal(0, Target.X / Target.W, 4);
            Assert.Equal(0, Target.Y / Target.W, 4);
            // x = 10 is half of the half width of 20, so it lands at 0.5; likewise y = 5 of 10
            // lands at 0.5.
            Assert.Equal(0.5f, Right.X / Right.W, 4);
            Assert.Equal(0.5f, Up.Y / Up.W, 4);
            // z = -20 is 30 units from the camera, exactly the far plane, so its depth is 1.
            Assert.Equal(1, Far.Z / Far.W, 4);
            // This box lies at z 11 to 12, behind the camera at z 10.
            Assert.False(Camera.IsVisibleByCamera(Vector3Class.Create(-1, -1, 11), Vector3Class.Create(1, 1, 12)));
            Assert.True(Camera.IsVisibleByCamera(Vector3Class.Create(-1, -1, -1), Vector3Class.Create(1, 1, 1)));
        }
    }
}
