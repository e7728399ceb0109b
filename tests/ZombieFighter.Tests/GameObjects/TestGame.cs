using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Base3DWrappers;
using GameObjects;
using MadMan3D.Definitions;
using MadMan3D.Definitions.MadCamera;
using MadMan3DPhysics;

namespace ZombieFighter.Tests.GameObjects
{
    /// <summary>
    /// A GameInstance over a real physics world and scene, with a renderer stand-in (a real
    /// camera, nothing drawn) and a content loader over files held in memory.
    /// </summary>
    public class TestGame : BinaryContentLoaderInterface
    {
        public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public GameInstance GameInstance;

        public TestGame()
        {
            GameInstance = new GameInstance(DispatchProxy.Create<RenderControllerInterface, NullRenderer>(), new PhysicsWorld(), null, this, null, null);
            // A world box around the camera, which sits at the origin looking down +Z.
            GameInstance.Scene.UpdateWorldDimensions(false, Vector3Class.Create(50, 50, 50), Vector3Class.Create(-50, -50, -50), 16);
        }

        public BinaryReader LoadContent(string filename) { return new BinaryReader(new MemoryStream(Files[filename])); }
        public string RootDirectory { get { return "Content"; } }
        public T Load<T>(string filename) { throw new NotSupportedException(); }
        public bool FileIsValid(string Filename) { return Files.ContainsKey(Filename); }
        public bool MeshByteLoad { get { return false; } }

        public class NullRenderer : DispatchProxy
        {
            RenderCameraManager Camera = new RenderCameraManager(new CameraInfo());
            List<PlaneClass> ClipPlanes = new List<PlaneClass>();

            protected override object Invoke(MethodInfo Method, object[] Args)
            {
                if (Method.Name == "get_Camera") return Camera;
                if (Method.Name == "get_ClipPlanes") return ClipPlanes;
                return Method.ReturnType.IsValueType && Method.ReturnType != typeof(void) ? Activator.CreateInstance(Method.ReturnType) : null;
            }
        }
    }
}
