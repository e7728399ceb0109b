/*
 * Pairs a named render target with its depth-stencil buffer so the device manager can treat them
 * as one object. Dispose releases both together, and device-lost and device-reset notifications do
 * nothing.
 */
using Microsoft.Xna.Framework.Graphics;

namespace MadMan3D.Rendering.DeviceManager.MadRTSManager
{
    class MadRTS : Mad3DObject
    {
        public RenderTarget2D RTS;
        public DepthStencilBuffer DepthStencilBuffer;

        public MadRTS(string Name, RenderTarget2D RTS, DepthStencilBuffer DepthStencilBuffer)
            : base(Name)
        {
            this.RTS = RTS;
            this.DepthStencilBuffer = DepthStencilBuffer;
        }

        public override void Dispose()
        {
            // Both resources are released inside this one check on RTS. After the first call RTS
            // is null, so calling again does nothing.
            if (RTS != null)
            {
                RTS.Dispose();
                RTS = null;

                DepthStencilBuffer.Dispose();
                DepthStencilBuffer = null;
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
