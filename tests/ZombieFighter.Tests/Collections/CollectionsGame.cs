/*
 * Lets collection tests build real game objects without a window or content on disk: the
 * constructor makes a GameInstance whose renderer and sound player are DispatchProxy objects, and
 * the helper methods write the byte layouts the game's loaders read, storing them in Files under
 * the path GetFile gives for each name and item type. A loader asks FileIsValid and LoadContent
 * for those paths, so a file has to be added before anything that reads it is created. The helpers
 * call GetFile on GameInstance, which is why the constructor builds it first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Base3DWrappers;
using GameObjects;
using GameObjects.Connections;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using MadMan3D.Definitions;
using MadMan3D.Definitions.MadCamera;
using MadMan3D.Definitions.MadShaders;
using MadMan3DPhysics;
using MadMan3DPhysics.Primitives;
using MadManWaveSound;
using Utilities;

namespace ZombieFighter.Tests.Collections
{
    /// <summary>
    /// A GameInstance over a real physics world and scene, with a renderer that draws nothing, a
    /// sound player that records the sounds it is asked to play, and content files held in memory.
    /// </summary>
    public class CollectionsGame : BinaryContentLoaderInterface
    {
        /// <summary>
        /// A name that was never added makes LoadContent throw KeyNotFoundException; FileIsValid
        /// lets a loader check first.
        /// </summary>
        public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        /// <summary>
        /// The same list is handed to the sound proxy, so tests read here the names of the sounds
        /// the game played.
        /// </summary>
        public List<string> Played = new List<string>();
        public GameInstance GameInstance;

        public CollectionsGame()
        {
            // DispatchProxy.Create returns an object that both implements the interface and
            // derives from RecordingSound, so the cast through object reaches its Played field.
            SoundPlayerInterface Sound = DispatchProxy.Create<SoundPlayerInterface, RecordingSound>();
            ((RecordingSound)(object)Sound).Played = Played;
            GameInstance = new GameInstance(DispatchProxy.Create<RenderControllerInterface, NullRenderer>(), new PhysicsWorld(), Sound, this, null, null);
        }

        /// <summary>
        /// Each call wraps a new stream at position 0, so the same file can be loaded any number of
        /// times.
        /// </summary>
        public BinaryReader LoadContent(string filename) { return new BinaryReader(new MemoryStream(Files[filename])); }
        public string RootDirectory { get { return "Content"; } }
        public T Load<T>(string filename) { throw new NotSupportedException(); }
        public bool FileIsValid(string Filename) { return Files.ContainsKey(Filename); }
        public bool MeshByteLoad { get { return false; } }

        public EntityNameStruct Sound(string Name)
        {
            EntityNameStruct SoundName = new EntityNameStruct(Name, "test");
            // An empty file is enough for FileIsValid to find the sound.
            Files[SoundName.GetFile(GameInstance, GameItemTypes.Sound)] = new byte[0];
            return SoundName;
        }

        /// <summary>
        /// A one-second clip with one bone slot and no keys.
        /// </summary>
        public void AnimationFile(string Name, string SubPath)
        {
            MemoryStream Stream = new MemoryStream();
            BinaryWriter Writer = new BinaryWriter(Stream);
            Writer.Write(Name); Writer.Write(1f); Writer.Write(1); Writer.Write(false);
            // Unlike the other helpers, this one stores the clip under the sub-path it is given
            // rather than "test".
            Files[new EntityNameStruct(Name, SubPath).GetFile(GameInstance, GameItemTypes.Animation)] = Stream.ToArray();
        }

        /// <summary>
        /// What every body file starts with: a sphere of radius 0.5 and mass 1 that reports its
        /// collisions, a "Head" connection, no collision primitives or damage spheres.
        /// </summary>
        BinaryWriter BodyFile(MemoryStream Stream)
        {
            // Every field is read back in this exact order; one write too many or too few shifts
            // each later field and corrupts the whole body.
            BinaryWriter Writer = new BinaryWriter(Stream);
            Writer.Write(false);
            // Only the serialized bytes of this body are wanted, so it is disposed right after
            // Write.
            Body Shape = new Body(GameInstance.PhysicsWorld, null, new Sphere_Geometry(MatrixClass.CreateFromIdentity(), Vector3Class.Create(), 0.5f), 1);
            Shape.ReportCollisions = true;
            Shape.Write(Writer);
            Shape.Dispose(GameInstance.RenderController);
            Writer.Write(1); Writer.Write(true); new ConnectionSphere("Head", 0.1f, null).Write(Writer);
            Writer.Write(false); SerialUtilities.Write(Writer, MatrixClass.CreateFromIdentity());
            Writer.Write(0); Writer.Write(0); Writer.Write(false); Writer.Write(false);
            return Writer;
        }

        public EntityNameStruct RigidBodyFile(string Name)
        {
            MemoryStream Stream = new MemoryStream();
            BinaryWriter Writer = BodyFile(Stream);
            // A rigid body file continues after the shared body part with a default ShaderInfo, a
            // false and a zero byte.
            new ShaderInfo().Write(Writer);
            Writer.Write(false); Writer.Write((byte)0);
            EntityNameStruct ItemName = new EntityNameStruct(Name, "test");
            Files[ItemName.GetFile(GameInstance, GameItemTypes.RigidBody)] = Stream.ToArray();
            return ItemName;
        }

        /// <summary>
        /// An animated body with one bone, read from the bytes a body file holds.
        /// </summary>
        public GameAnimatedBody AnimatedBody(string Name)
        {
            MemoryStream Stream = new MemoryStream();
            BinaryWriter Writer = BodyFile(Stream);
            // This tail is the one-bone part; the "rest" clip written below has a length of 0 and
            // the bone list {0}.
            Writer.Write(1); Writer.Write(true);
            Writer.Write(-1); Writer.Write(-1); Writer.Write(-1); Writer.Write(0); Writer.Write(0); Writer.Write(false);
            SerialUtilities.Write(Writer, new int[0]); Writer.Write(0); SerialUtilities.Write(Writer, new int[0]);
            Writer.Write(-1); Writer.Write(-1); Writer.Write(-1);
            Writer.Write("rest"); Writer.Write(0f); Writer.Write(1); Writer.Write(false); SerialUtilities.Write(Writer, new int[] { 0 });
            SerialUtilities.Write(Writer, new string[] { "" });
            Writer.Write(0);
            // The stream is rewound because the writes left it at its end, where the reader would
            // find nothing.
            Stream.Position = 0;
            // The body is read straight from the stream, so nothing is added to Files for it.
            return new GameAnimatedBody(GameInstance, new BinaryReader(Stream), new EntityNameStruct(Name, "test"));
        }

        public class NullRenderer : DispatchProxy
        {
            /// <summary>
            /// A single camera manager is kept so that every read of Camera returns the same
            /// object.
            /// </summary>
            RenderCameraManager Camera = new RenderCameraManager(new CameraInfo());

            protected override object Invoke(MethodInfo Method, object[] Args)
            {
                if (Method.Name == "get_Camera") return Camera;
                // Value-typed results get their default (0, false) and reference results null, so
                // any other renderer call does nothing; void is excluded because typeof(void)
                // counts as a value type and Activator cannot create it.
                return Method.ReturnType.IsValueType && Method.ReturnType != typeof(void) ? Activator.CreateInstance(Method.ReturnType) : null;
            }
        }

        /// <summary>
        /// Loaded sounds get the IDs 0, 1, 2...; each PlaySound is recorded by the file name it
        /// was loaded from.
        /// </summary>
        public class RecordingSound : DispatchProxy
        {
            public List<string> Played;
            List<string> Loaded = new List<string>();

            protected override object Invoke(MethodInfo Method, object[] Args)
            {
                if (Method.Name == "LoadSound")
                {
                    // The ID returned is the index into Loaded, so the first sound loaded gets 0
                    // and the second 1.
                    Loaded.Add((string)Args[0]);
                    return Loaded.Count - 1;
                }
                if (Method.Name == "PlaySound")
                    Played.Add(Path.GetFileNameWithoutExtension(Loaded[(int)Args[0]]));
                return Method.ReturnType.IsValueType && Method.ReturnType != typeof(void) ? Activator.CreateInstance(Method.ReturnType) : null;
            }
        }
    }
}
