/*
 * Holds a named mesh for the device manager. Dispose releases the mesh once and nulls the
 * reference, and device-lost and device-reset notifications do nothing for it.
 */
using Microsoft.Xna.Framework.Graphics;

namespace MadMan3D.Rendering.DeviceManager.MadMeshManager
{
    class MadMesh : Mad3DObject
    {
        public MyMesh Mesh;

        public MadMesh(string Name, MyMesh Mesh)
            : base(Name)
        {
            this.Mesh = Mesh;
        }

        public override void Dispose()
        {
            // The null check means a second Dispose call does nothing instead of disposing the
            // mesh again.
            if (Mesh != null)
            {
                Mesh.Dispose();
                Mesh = null;
            }
        }

        public override void OnDeviceLost()
        {
        }

        public override void OnDeviceReset(GraphicsDevice device)
        {
        }
    }
}
