using System.IO;
using Base3DWrappers;
using MadMan3D.Definitions;
using MadMan3D.Definitions.MadCamera;
using MadMan3D.Definitions.MadMesh;
using MadMan3D.Definitions.MadShaders;
using Microsoft.Xna.Framework;
using Utilities;

namespace MadMan3DPhysics.Primitives
{
    /// <summary>
    /// The stored byte that Primitive.Read switches on.
    /// </summary>
    public enum PrimitiveTypes : byte
    {
        Sphere = 0,
        Box = 1,
        Cone = 2,
        TriMesh = 3,
    }

    /// <summary>
    /// A collision or debug shape. It is placed by its local rotation and position relative to its
    /// body, and UpdateWorld moves it to world space with the body's pose. Scaling holds the
    /// shape's size (a box's sides, a sphere's radius in X); every shape collides as the oriented
    /// box of its half extents, except the sphere, which PhysicsWorld tests as a sphere.
    /// Serialised form: type byte, local rotation, local position, then the subtype's data.
    /// </summary>
    public abstract class Primitive
    {
        protected MatrixClass LocalRotation = MatrixClass.CreateFromIdentity();
        protected Vector3Class LocalPosition = Vector3Class.Create();
        protected Vector3Class Scaling = Vector3Class.Create(1, 1, 1);
        private MatrixClass rotation = MatrixClass.CreateFromIdentity();
        private Vector3Class position = Vector3Class.Create();
        private ShaderInfo DebugShader;

        public bool Enabled = true;

        protected Primitive(MatrixClass Rotation, Vector3Class Position)
        {
            Initialize(Position, Rotation);
            UpdateWorld(Vector3Class.Create(), MatrixClass.CreateFromIdentity());
        }

        public abstract PrimitiveTypes Type { get; }

        /// <summary>
        /// World position, set by UpdateWorld.
        /// </summary>
        public Vector3Class Position { get { return position; } }

        /// <summary>
        /// World rotation, set by UpdateWorld.
        /// </summary>
        public MatrixClass Rotation { get { return rotation; } }

        public void GetScaling(Vector3Class Result)
        {
            Result.SetValue(Scaling);
        }

        public void SetScaling(Vector3Class Value)
        {
            Scaling.SetValue(Value);
        }

        public void Initialize(Vector3Class LocalPos, MatrixClass LocalRot)
        {
            LocalPosition.SetValue(LocalPos);
            LocalRotation.SetValue(LocalRot);
        }

        public void UpdateWorld(Vector3Class WorldPos, MatrixClass WorldRot)
        {
            rotation.BaseMatrix = LocalRotation.BaseMatrix * WorldRot.BaseMatrix;
            rotation.BaseMatrix.Translation = Vector3.Zero;
            position.BaseVector = Vector3.TransformNormal(LocalPosition.BaseVector, WorldRot.BaseMatrix) + WorldPos.BaseVector;
        }

        /// <summary>
        /// Half the size along the shape's own axes.
        /// </summary>
        internal virtual Vector3 HalfExtents
        {
            get { return Scaling.BaseVector * 0.5f; }
        }

        /// <summary>
        /// World axis-aligned box around the shape.
        /// </summary>
        internal void GetWorldBounds(out Vector3 Min, out Vector3 Max)
        {
            GetBounds(rotation.BaseMatrix, position.BaseVector, out Min, out Max);
        }

        /// <summary>
        /// Axis-aligned box around the shape in its body's space.
        /// </summary>
        internal void GetLocalBounds(out Vector3 Min, out Vector3 Max)
        {
            GetBounds(LocalRotation.BaseMatrix, LocalPosition.BaseVector, out Min, out Max);
        }

        private void GetBounds(Matrix r, Vector3 Center, out Vector3 Min, out Vector3 Max)
        {
            Vector3 h = HalfExtents;
            Vector3 e = new Vector3(
                System.Math.Abs(r.M11) * h.X + System.Math.Abs(r.M21) * h.Y + System.Math.Abs(r.M31) * h.Z,
                System.Math.Abs(r.M12) * h.X + System.Math.Abs(r.M22) * h.Y + System.Math.Abs(r.M32) * h.Z,
                System.Math.Abs(r.M13) * h.X + System.Math.Abs(r.M23) * h.Y + System.Math.Abs(r.M33) * h.Z);
            Min = Center - e;
            Max = Center + e;
        }

        /// <summary>
        /// Distance along the ray to the shape, or float.MaxValue on a miss.
        /// </summary>
        internal virtual float RayDistance(Vector3 Origin, Vector3 Direction)
        {
            Matrix inv = Matrix.Invert(rotation.BaseMatrix);
            Vector3 o = Vector3.TransformNormal(Origin - position.BaseVector, inv);
            Vector3 d = Vector3.TransformNormal(Direction, inv);
            Vector3 h = HalfExtents;
            return CrazyMath.RayBox(o, d, -h, h);
        }

        /// <summary>
        /// Distance from the camera to the shape under a screen point given in -1..1 device
        /// coordinates; float.MaxValue when the ray misses.
        /// </summary>
        public float CursorIntersectionTest(Vector2Class ScreenPos, RenderCameraManager Camera)
        {
            Vector3 Origin, Direction;
            CrazyMath.ScreenRay(ScreenPos, Camera, out Origin, out Direction);
            return RayDistance(Origin, Direction);
        }

        protected abstract MadPrimitives DebugMesh { get; }

        /// <summary>
        /// Draws the shape's mesh through the render controller, scaled to the shape and placed at
        /// its world pose.
        /// </summary>
        public void DebugDraw(RenderControllerInterface RenderController, ColorClass Color, bool WireFrame = false, bool Translucent = false)
        {
            if (DebugShader == null)
            {
                DebugShader = new ShaderInfo();
                DebugShader.MeshPrimitive = DebugMesh;
                DebugShader.MeshName = DebugMeshName;
                DebugShader.Initialize(RenderController);
            }
            DebugShader.RenderWireFrame = WireFrame;
            DebugShader.AlphaBlend = Translucent;
            DebugShader.Alpha = Translucent ? Color.A / 255f : 1f;
            DebugShader.MaterialStruct.Diffuse.SetValue(Color);
            MatrixClass World = MatrixClass.Create();
            World.BaseMatrix = Matrix.CreateScale(DebugScale) * rotation.BaseMatrix * Matrix.CreateTranslation(position.BaseVector);
            RenderController.Render(DebugShader, World);
        }

        protected virtual string DebugMeshName { get { return null; } }

        protected virtual Vector3 DebugScale { get { return Scaling.BaseVector; } }

        public void Dispose(RenderControllerInterface RenderController)
        {
            if (DebugShader != null)
            {
                DebugShader.Dispose(RenderController);
                DebugShader = null;
            }
        }

        public void Write(BinaryWriter bwriter)
        {
            bwriter.Write((byte)Type);
            SerialUtilities.Write(bwriter, LocalRotation);
            SerialUtilities.Write(bwriter, LocalPosition);
            WriteData(bwriter);
        }

        protected abstract void WriteData(BinaryWriter bwriter);

        public static Primitive Read(BinaryReader breader, RenderControllerInterface RenderController)
        {
            PrimitiveTypes Type = (PrimitiveTypes)breader.ReadByte();
            MatrixClass Rotation = MatrixClass.Create();
            SerialUtilities.ReadMatrix(breader, Rotation);
            Vector3Class Position = Vector3Class.Create();
            SerialUtilities.ReadVector3(breader, Position);
            switch (Type)
            {
                case PrimitiveTypes.Sphere: return new Sphere_Geometry(breader, Rotation, Position);
                case PrimitiveTypes.Box: return new Box_Geometry(breader, Rotation, Position);
                case PrimitiveTypes.Cone: return new Cone_Geometry(breader, Rotation, Position);
                case PrimitiveTypes.TriMesh: return new Trimesh_Geometry(breader, Rotation, Position);
                default: throw new System.Exception("Unknown primitive type : " + Type);
            }
        }
    }
}
