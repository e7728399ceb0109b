// Stands in for the XNA 3.1 members of GraphicsDevice, PresentationParameters, SurfaceFormat and
// RenderTarget2D that MonoGame 3.8.3 lacks, as C# 14 extension members. What MonoGame keeps
// elsewhere is handed on to it; what it has no place for is kept per device.
using System.Runtime.CompilerServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public static class GraphicsDeviceExtensions
    {
        private class DeviceStandIns
        {
            public RenderState RenderState;
            public DepthStencilBuffer DepthStencilBuffer;
            public ClipPlaneCollection ClipPlanes = new ClipPlaneCollection();
            public VertexDeclaration VertexDeclaration;
        }

        private static readonly ConditionalWeakTable<GraphicsDevice, DeviceStandIns> standIns =
            new ConditionalWeakTable<GraphicsDevice, DeviceStandIns>();

        private static DeviceStandIns Of(GraphicsDevice device)
        {
            return standIns.GetValue(device, d => new DeviceStandIns { RenderState = new RenderState(d) });
        }

        extension(GraphicsDevice device)
        {
            public RenderState RenderState
            {
                get { return Of(device).RenderState; }
            }

            /// <summary>
            /// Starts out as the back buffer's depth surface. Setting it is only kept: MonoGame
            /// draws into the depth surface of the render target that is set.
            /// </summary>
            public DepthStencilBuffer DepthStencilBuffer
            {
                get
                {
                    DeviceStandIns standIn = Of(device);
                    if (standIn.DepthStencilBuffer == null)
                    {
                        PresentationParameters pp = device.PresentationParameters;
                        standIn.DepthStencilBuffer = new DepthStencilBuffer(device, pp.BackBufferWidth, pp.BackBufferHeight,
                            pp.DepthStencilFormat, (MultiSampleType)pp.MultiSampleCount, 0);
                    }
                    return standIn.DepthStencilBuffer;
                }
                set { Of(device).DepthStencilBuffer = value; }
            }

            public ClipPlaneCollection ClipPlanes
            {
                get { return Of(device).ClipPlanes; }
            }

            public GraphicsDeviceCapabilities GraphicsDeviceCapabilities
            {
                get { return new GraphicsDeviceCapabilities(device); }
            }

            /// <summary>
            /// MonoGame takes the declaration from the vertex buffer, so this is only kept.
            /// </summary>
            public VertexDeclaration VertexDeclaration
            {
                get { return Of(device).VertexDeclaration; }
                set { Of(device).VertexDeclaration = value; }
            }

            public VertexStreamCollection Vertices
            {
                get { return new VertexStreamCollection(device); }
            }

            /// <summary>
            /// Sets one of the targets (0 to 3) and hands the bound ones, from 0 up to the first
            /// empty index, on to MonoGame. Null in index 0 goes back to the back buffer.
            /// </summary>
            public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
            {
                RenderTargetBinding[] bound = device.GetRenderTargets();
                RenderTarget2D[] targets = new RenderTarget2D[System.Math.Max(bound.Length, renderTargetIndex + 1)];
                for (int i = 0; i < bound.Length; i++)
                {
                    targets[i] = bound[i].RenderTarget as RenderTarget2D;
                }
                targets[renderTargetIndex] = renderTarget;

                int count = 0;
                while (count < targets.Length && targets[count] != null) count++;

                if (count == 0)
                {
                    device.SetRenderTarget(null);
                    return;
                }
                RenderTargetBinding[] bindings = new RenderTargetBinding[count];
                for (int i = 0; i < count; i++)
                {
                    bindings[i] = new RenderTargetBinding(targets[i]);
                }
                device.SetRenderTargets(bindings);
            }

            public RenderTarget2D GetRenderTarget(int renderTargetIndex)
            {
                RenderTargetBinding[] bound = device.GetRenderTargets();
                if (renderTargetIndex >= bound.Length) return null;
                return bound[renderTargetIndex].RenderTarget as RenderTarget2D;
            }
        }

        extension(PresentationParameters pp)
        {
            /// <summary>
            /// MonoGame chooses the number of back buffers itself.
            /// </summary>
            public int BackBufferCount
            {
                set { }
            }

            /// <summary>
            /// MonoGame chooses how buffers are swapped itself.
            /// </summary>
            public SwapEffect SwapEffect
            {
                set { }
            }

            public DepthFormat AutoDepthStencilFormat
            {
                get { return pp.DepthStencilFormat; }
                set { pp.DepthStencilFormat = value; }
            }

            /// <summary>
            /// MonoGame has a depth surface whenever the format is not None.
            /// </summary>
            public bool EnableAutoDepthStencil
            {
                get { return pp.DepthStencilFormat != DepthFormat.None; }
                set
                {
                    if (!value) pp.DepthStencilFormat = DepthFormat.None;
                    else if (pp.DepthStencilFormat == DepthFormat.None) pp.DepthStencilFormat = DepthFormat.Depth24Stencil8;
                }
            }

            public MultiSampleType MultiSampleType
            {
                get { return (MultiSampleType)pp.MultiSampleCount; }
                set { pp.MultiSampleCount = (int)value; }
            }

            /// <summary>
            /// MonoGame has no quality levels for multisampling.
            /// </summary>
            public int MultiSampleQuality
            {
                get { return 0; }
            }
        }

        extension(SurfaceFormat)
        {
            /// <summary>
            /// XNA 3.1 lets the device pick the back buffer format; MonoGame's own pick is Color.
            /// </summary>
            public static SurfaceFormat Unknown
            {
                get { return SurfaceFormat.Color; }
            }
        }

        extension(RenderTarget2D renderTarget)
        {
            /// <summary>
            /// A MonoGame render target is itself the texture.
            /// </summary>
            public Texture2D GetTexture()
            {
                return renderTarget;
            }
        }
    }
}
