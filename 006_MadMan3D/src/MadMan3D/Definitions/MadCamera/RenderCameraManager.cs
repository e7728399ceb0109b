/*
 * Hands a camera from the game to the renderer through a locked pending copy: SetCamera copies the
 * caller's camera into Pending, and Update moves the latest pending copy into the live camera,
 * overwriting it in place, then rebuilds its matrices. A snapshot set twice before an Update keeps
 * only the second.
 */
using Base3DWrappers;

namespace MadMan3D.Definitions.MadCamera
{
    /// <summary>
    /// The renderer's main view. The game publishes a camera snapshot with SetCamera; Update,
    /// once per frame, takes the latest snapshot and rebuilds the matrices the renderer reads.
    /// 2D drawing works in clip space, so ViewProj2D is the identity.
    /// </summary>
    public class RenderCameraManager
    {
        private CameraInfo Camera;
        private CameraInfo Pending = new CameraInfo();
        private bool PendingSet = false;

        public MatrixClass ViewProj2D = MatrixClass.CreateFromIdentity();

        public RenderCameraManager(CameraInfo Camera)
        {
            this.Camera = Camera;
            // Builds the matrices at once so they are valid before the first Update.
            Camera.Finalizio();
        }

        public CameraInfo GetCamera()
        {
            return Camera;
        }

        public CameraInfo CloneCameraInfo()
        {
            CameraInfo Result = new CameraInfo();
            Result.CloneFrom(Camera);
            return Result;
        }

        public void SetCamera(CameraInfo NewCamera)
        {
            lock (Pending)
            {
                // Copying lets the caller keep changing its own camera after the call.
                Pending.CloneFrom(NewCamera);
                PendingSet = true;
            }
        }

        public void Update()
        {
            lock (Pending)
            {
                if (PendingSet)
                {
                    Camera.CloneFrom(Pending);
                    PendingSet = false;
                }
            }
            // Rebuilt every frame, even when no new snapshot arrived.
            Camera.Finalizio();
        }

        /// <summary>
        /// These return the live camera's own objects, which CloneFrom overwrites in place, so a
        /// held reference follows later Updates; CloneCameraInfo gives a separate copy.
        /// </summary>
        public Vector3Class Position { get { return Camera.Position; } }
        public Vector3Class DirectionVector { get { return Camera.DirectionVector; } }
        public Vector3Class TangentUpVector { get { return Camera.TangentUpVector; } }
        public MatrixClass View { get { return Camera.View; } }
        public MatrixClass Projection { get { return Camera.Projection; } }
        public MatrixClass ViewProjection { get { return Camera.ViewProjection; } }
        public MatrixClass InvViewProjection { get { return Camera.InvViewProjection; } }

        public bool IsVisibleByCamera(Vector3Class Min, Vector3Class Max)
        {
            return Camera.IsVisibleByCamera(Min, Max);
        }
    }
}
