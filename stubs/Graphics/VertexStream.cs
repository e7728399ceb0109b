// Stands in for XNA 3.1's GraphicsDevice.Vertices (VertexStreamCollection, VertexStream).
// SetSource hands the buffer on to MonoGame's SetVertexBuffer, which reads the layout from the
// buffer's own VertexDeclaration. Stream 0 is the only one the code sets.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public class VertexStreamCollection
    {
        private readonly GraphicsDevice device;

        internal VertexStreamCollection(GraphicsDevice device)
        {
            this.device = device;
        }

        public VertexStream this[int index]
        {
            get { return new VertexStream(device, index); }
        }
    }

    public class VertexStream
    {
        private readonly GraphicsDevice device;
        private readonly int index;

        internal VertexStream(GraphicsDevice device, int index)
        {
            this.device = device;
            this.index = index;
        }

        public void SetSource(VertexBuffer vertexBuffer, int offsetInBytes, int vertexStride)
        {
            if (index != 0)
                throw new NotSupportedException("Only vertex stream 0 is handed on to MonoGame.");
            device.SetVertexBuffer(vertexBuffer, offsetInBytes / vertexStride);
        }
    }
}
