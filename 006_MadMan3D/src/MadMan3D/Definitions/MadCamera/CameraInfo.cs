/*
 * Keeps a camera's eye, look direction, target, heading and pitch angles and tangent frame
 * consistent with one another, then caches the matrices and frustum built from them. The setters
 * for direction and angles end in SetRotations, which derives DirectionVector from the two angles,
 * places Target along it at the old target distance and rebuilds the tangents. Finalizio records
 * the position, target and lens it built from; Refresh compares those with the current values and
 * rebuilds only on a difference. Reflect and CloneFrom change state that this comparison does not
 * see, so they set the recorded lens to NaN, which never compares equal, forcing the next read to
 * rebuild.
 */
using System;
using System.IO;
using Base3DWrappers;
using Microsoft.Xna.Framework;

namespace MadMan3D.Definitions.MadCamera
{
    /// <summary>
    /// A view: position, look direction and target, field of view, aspect ratio and depth planes.
    /// Finalizio builds the view and projection from them; the matrices are also brought up to
    /// date whenever they are read after a change. The rotations are those of Utilities.Rotation:
    /// the heading about Y (0 looks down +X) and the pitch above the horizon, in radians.
    /// </summary>
    public class CameraInfo
    {
        public float FOV = MathHelper.PiOver4;
        public float AspectRatio = 16f / 9f;
        public float ZNearPlane = 0.1f;
        public float ZFarPlane = 1000f;

        public Vector3Class Position = Vector3Class.Create(0, 0, 0);
        public Vector3Class Target = Vector3Class.Create(0, 0, 1);
        public Vector3Class DirectionVector = Vector3Class.Create(0, 0, 1);
        public Vector3Class TangentVector = Vector3Class.Create(-1, 0, 0);
        public Vector3Class TangentUpVector = Vector3Class.Create(0, 1, 0);

        public MatrixClass View = MatrixClass.CreateFromIdentity();
        public MatrixClass Projection = MatrixClass.CreateFromIdentity();

        private MatrixClass viewProjection = MatrixClass.CreateFromIdentity();
        private MatrixClass invViewProjection = MatrixClass.CreateFromIdentity();
        private BoundingFrustum Frustum = new BoundingFrustum(Matrix.Identity);
        private float rotationHorizantal, rotationVertical;
        // The inputs the matrices were last built from; a difference rebuilds them.
        private Vector3 BuiltPosition, BuiltTarget;
        /// <summary>
        /// NaN makes the first Refresh always rebuild, since a NaN component never equals the
        /// current lens.
        /// </summary>
        private Vector4 BuiltLens = new Vector4(float.NaN);
        private bool Reflected;
        private Plane ReflectionPlane;

        public CameraInfo()
        {
            // Derives the angles and tangents from the default +Z direction; Target already lies
            // one unit ahead of the origin, so the distance stays 1.
            SetDirectionVector(DirectionVector);
        }

        public CameraInfo(BinaryReader breader)
        {
            // Position is read before SetTarget so the look direction is taken from the stored
            // eye; the ten floats follow the order Write emits.
            Position.SetValue(breader.ReadSingle(), breader.ReadSingle(), breader.ReadSingle());
            SetTarget(breader.ReadSingle(), breader.ReadSingle(), breader.ReadSingle());
            FOV = breader.ReadSingle();
            AspectRatio = breader.ReadSingle();
            ZNearPlane = breader.ReadSingle();
            ZFarPlane = breader.ReadSingle();
        }

        public void Write(BinaryWriter bwriter)
        {
            foreach (float f in new float[] { Position.X, Position.Y, Position.Z, Target.X, Target.Y, Target.Z, FOV, AspectRatio, ZNearPlane, ZFarPlane })
            {
                bwriter.Write(f);
            }
        }

        public void CloneFrom(CameraInfo Source)
        {
            FOV = Source.FOV;
            AspectRatio = Source.AspectRatio;
            ZNearPlane = Source.ZNearPlane;
            ZFarPlane = Source.ZFarPlane;
            Position.SetValue(Source.Position);
            Target.SetValue(Source.Target);
            DirectionVector.SetValue(Source.DirectionVector);
            TangentVector.SetValue(Source.TangentVector);
            TangentUpVector.SetValue(Source.TangentUpVector);
            rotationHorizantal = Source.rotationHorizantal;
            rotationVertical = Source.rotationVertical;
            Reflected = Source.Reflected;
            ReflectionPlane = Source.ReflectionPlane;
            // The built position and target are not copied; the NaN lens alone makes this copy
            // rebuild on its next read.
            BuiltLens = new Vector4(float.NaN);
        }

        public float RotationHorizantal
        {
            get { return rotationHorizantal; }
            set { SetRotations(value, rotationVertical); }
        }

        public float RotationVertical
        {
            get { return rotationVertical; }
            set { SetRotations(rotationHorizantal, value); }
        }

        private void SetRotations(float Horizantal, float Vertical)
        {
            float Distance = TargetDistance();
            // Heading h and pitch v give the unit vector (cos v cos h, sin v, -cos v sin h): h =
            // 0, v = 0 looks down +X, h = π/2 looks down -Z, v = π/2 looks straight up.
            DirectionVector.SetValue((float)(Math.Cos(Vertical) * Math.Cos(Horizantal)), (float)Math.Sin(Vertical), -(float)(Math.Cos(Vertical) * Math.Sin(Horizantal)));
            Target.BaseVector = Position.BaseVector + DirectionVector.BaseVector * Distance;
            rotationHorizantal = Horizantal;
            rotationVertical = Vertical;
            UpdateTangents();
        }

        private float TargetDistance()
        {
            float Distance = Vector3.Distance(Position.BaseVector, Target.BaseVector);
            // When eye and target coincide the distance falls back to 1, so the target is put one
            // unit ahead instead of on the eye.
            return Distance > 1e-5f ? Distance : 1f;
        }

        /// <summary>
        /// Moves the camera and its target together, so the look direction stays.
        /// </summary>
        public void SetPosition(Vector3Class NewPosition) { SetPosition(NewPosition.X, NewPosition.Y, NewPosition.Z); }
        public void SetPosition(float X, float Y, float Z)
        {
            float Distance = TargetDistance();
            Position.SetValue(X, Y, Z);
            Target.BaseVector = Position.BaseVector + DirectionVector.BaseVector * Distance;
        }

        public void SetTarget(Vector3Class NewTarget) { SetTarget(NewTarget.X, NewTarget.Y, NewTarget.Z); }
        public void SetTarget(float X, float Y, float Z)
        {
            Vector3 Direction = new Vector3(X, Y, Z) - Position.BaseVector;
            // A target within 1e-5 of the eye gives no direction, so the call changes nothing.
            if (Direction.LengthSquared() < 1e-10f)
            {
                return;
            }
            // SetRotations places the target at the old distance; the next line then moves it to
            // the exact requested point.
            SetDirectionVector(Vector3Class.Create(Direction.X, Direction.Y, Direction.Z));
            Target.SetValue(X, Y, Z);
        }

        /// <summary>
        /// Looks along Direction (normalised); the target keeps its distance and the rotations
        /// follow.
        /// </summary>
        public void SetDirectionVector(Vector3Class Direction)
        {
            Vector3Class Temp = Vector3Class.Create();
            SetRotations(Utilities.Rotation.Horizantal_Rotation(Direction), Utilities.Rotation.Vertical_Rotation(Direction, Temp));
        }

        private void UpdateTangents()
        {
            // Side is Up × direction; for direction +X that is (0, 0, -1), and the up tangent,
            // direction × side, comes out as (0, 1, 0).
            Vector3 Side = Vector3.Cross(Vector3.Up, DirectionVector.BaseVector);
            if (Side.LengthSquared() < 1e-10f)
            {
                // Looking straight up or down makes the cross product vanish, so the side is taken
                // from the heading alone; at heading 0 this gives the same (0, 0, -1) as the
                // regular case.
                Side = new Vector3(-(float)Math.Sin(rotationHorizantal), 0, -(float)Math.Cos(rotationHorizantal));
            }
            Side.Normalize();
            TangentVector.BaseVector = Side;
            TangentUpVector.BaseVector = Vector3.Cross(DirectionVector.BaseVector, Side);
        }

        /// <summary>
        /// Mirrors the camera in the plane: the eye and target move to their mirror images, and
        /// the view gains the reflection so the picture is the mirrored one.
        /// </summary>
        public void Reflect(PlaneClass Plane, MatrixClass Temp)
        {
            Temp.SetAs_Reflection(Plane);
            Vector3Class MirroredTarget = Vector3Class.Create(Target);
            MirroredTarget.TransformCoordinate(Temp);
            Position.TransformCoordinate(Temp);
            Target.SetValue(MirroredTarget);
            // The direction and tangents are mirrored directly rather than through the angles,
            // which keep their old values.
            DirectionVector.SetAs_TransformNormal(DirectionVector, Temp);
            TangentVector.SetAs_TransformNormal(TangentVector, Temp);
            TangentUpVector.SetAs_TransformNormal(TangentUpVector, Temp);
            // Reflecting twice toggles back to an unmirrored view.
            Reflected = !Reflected;
            ReflectionPlane = Plane.BasePlane;
            BuiltLens = new Vector4(float.NaN);
        }

        /// <summary>
        /// Builds View, Projection, ViewProjection, its inverse and the view frustum.
        /// </summary>
        public void Finalizio()
        {
            if (Reflected)
            {
                // Position and target are already mirrored; transforming them by the mirror again
                // returns the real eye and target, and the leading Mirror reflects every world
                // point before the look-at, so the picture comes out mirrored.
                Matrix Mirror = Matrix.CreateReflection(ReflectionPlane);
                View.BaseMatrix = Mirror * Matrix.CreateLookAt(Vector3.Transform(Position.BaseVector, Mirror), Vector3.Transform(Target.BaseVector, Mirror), Vector3.TransformNormal(TangentUpVector.BaseVector, Mirror));
            }
            else
            {
                // The view looks along DirectionVector from the eye, so the target's distance does
                // not affect it.
                View.BaseMatrix = Matrix.CreateLookAt(Position.BaseVector, Position.BaseVector + DirectionVector.BaseVector, TangentUpVector.BaseVector);
            }
            Projection.BaseMatrix = Matrix.CreatePerspectiveFieldOfView(FOV, AspectRatio, ZNearPlane, ZFarPlane);
            viewProjection.BaseMatrix = View.BaseMatrix * Projection.BaseMatrix;
            invViewProjection.BaseMatrix = Matrix.Invert(viewProjection.BaseMatrix);
            Frustum.Matrix = viewProjection.BaseMatrix;
            BuiltPosition = Position.BaseVector;
            BuiltTarget = Target.BaseVector;
            // These snapshots are what Refresh compares against.
            BuiltLens = new Vector4(FOV, AspectRatio, ZNearPlane, ZFarPlane);
        }

        private void Refresh()
        {
            // Only position, target and the four lens values are compared; View and Projection
            // read directly as fields are as of the last build, while ViewProjection,
            // InvViewProjection and frustum tests come through here.
            if (BuiltPosition != Position.BaseVector || BuiltTarget != Target.BaseVector || BuiltLens != new Vector4(FOV, AspectRatio, ZNearPlane, ZFarPlane))
            {
                Finalizio();
            }
        }

        public MatrixClass ViewProjection { get { Refresh(); return viewProjection; } }
        public MatrixClass InvViewProjection { get { Refresh(); return invViewProjection; } }

        /// <summary>
        /// True when the box touches the view frustum.
        /// </summary>
        public bool IsVisibleByCamera(Vector3Class Min, Vector3Class Max)
        {
            Refresh();
            // The box is axis-aligned, with Min and Max as its opposite corners.
            return Frustum.Intersects(new BoundingBox(Min.BaseVector, Max.BaseVector));
        }
    }
}
