// Stands in for XNA 3.1's RenderTarget, the base of RenderTarget2D, which MonoGame does not
// make public. It holds a RenderTarget2D and disposes it.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public class RenderTarget : IDisposable
    {
        private RenderTarget2D target;

        private RenderTarget(RenderTarget2D target)
        {
            this.target = target;
        }

        public static implicit operator RenderTarget(RenderTarget2D target)
        {
            return target == null ? null : new RenderTarget(target);
        }

        public void Dispose()
        {
            target.Dispose();
        }
    }
}
