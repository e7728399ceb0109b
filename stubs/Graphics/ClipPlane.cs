// Stands in for XNA 3.1's user clip planes (ClipPlane, ClipPlaneCollection) and the
// GraphicsDeviceCapabilities that counts them. MonoGame has no fixed-function clip planes:
// the planes are kept per device and are not handed on, so nothing is clipped by them.
namespace Microsoft.Xna.Framework.Graphics
{
    public class ClipPlane
    {
        public bool IsEnabled { get; set; }

        public Plane Plane { get; set; }
    }

    public class ClipPlaneCollection
    {
        /// <summary>
        /// Direct3D 9 gives six user clip planes.
        /// </summary>
        private readonly ClipPlane[] planes = new ClipPlane[6];

        internal ClipPlaneCollection()
        {
            for (int i = 0; i < planes.Length; i++)
            {
                planes[i] = new ClipPlane();
            }
        }

        public ClipPlane this[int index]
        {
            get { return planes[index]; }
        }

        public int Count
        {
            get { return planes.Length; }
        }
    }

    public class GraphicsDeviceCapabilities
    {
        private readonly GraphicsDevice device;

        internal GraphicsDeviceCapabilities(GraphicsDevice device)
        {
            this.device = device;
        }

        public int MaxUserClipPlanes
        {
            get { return device.ClipPlanes.Count; }
        }
    }
}
