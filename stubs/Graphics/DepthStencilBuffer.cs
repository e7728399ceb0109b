// Stands in for XNA 3.1's DepthStencilBuffer. MonoGame gives the back buffer and each
// RenderTarget2D a depth surface of their own, so this only carries the format and its lifetime.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public class DepthStencilBuffer : IDisposable
    {
        private DepthFormat format;

        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format)
            : this(graphicsDevice, width, height, format, MultiSampleType.None, 0)
        {
        }

        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format,
            MultiSampleType multiSampleType, int multiSampleQuality)
        {
            this.format = format;
        }

        public DepthFormat Format
        {
            get { return format; }
        }

        /// <summary>
        /// Holds no surface, so there is nothing to free.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
