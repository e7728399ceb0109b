/*
 * Builds render surfaces, each a render target paired with a depth-stencil buffer of the same size
 * and depth format, and stores them in the inherited collection under integer indices.
 */
using Microsoft.Xna.Framework.Graphics;

namespace MadMan3D.Rendering.DeviceManager.MadRTSManager
{
    internal class RTSManager : Mad3DCollection
    {
        /// <summary>
        /// The content directory is null because these objects are made on the device and are not
        /// read from files.
        /// </summary>
        public RTSManager()
                :base(null)
        {
        }

        public MadRTS this[int index]
        {
            get 
            {
                return ((MadRTS)(base.GetObject(index)));
            }
        }

        public int CreateRenderToSurface(string name, int width, int height, 
                    SurfaceFormat r_format, bool depthstencil, DepthFormat d_format)
        {
            if (_device == null)
                throw new DeviceLostException();

            Microsoft.Xna.Framework.Graphics.RenderTarget2D RenderToSurface
            						= new RenderTarget2D(_device, width, height, false, r_format, d_format, 0, RenderTargetUsage.PlatformContents);

            DepthStencilBuffer DepthSurface = new DepthStencilBuffer(_device, width, height, d_format);
            MadRTS rts = new MadRTS(name, RenderToSurface, DepthSurface);
            return base.InsertObject(rts);
        }

    }
}
