// Stands in for XNA 3.1's GraphicsDevice.RenderState. Each property reads MonoGame's current
// RasterizerState, DepthStencilState or BlendState and sets a changed copy on the device.
// The alpha test has no counterpart in MonoGame's pipeline: its values are kept and not applied.
namespace Microsoft.Xna.Framework.Graphics
{
    public class RenderState
    {
        private readonly GraphicsDevice device;

        // XNA 3.1 keeps the blend factors while blending is off; MonoGame's BlendState cannot.
        private bool alphaBlendEnable;
        private Blend sourceBlend = Blend.One;
        private Blend destinationBlend = Blend.Zero;

        internal RenderState(GraphicsDevice device)
        {
            this.device = device;
        }

        #region rasterizer
        public bool MultiSampleAntiAlias
        {
            get { return device.RasterizerState.MultiSampleAntiAlias; }
            set
            {
                if (value == MultiSampleAntiAlias) return;
                RasterizerState state = CopyRasterizer();
                state.MultiSampleAntiAlias = value;
                device.RasterizerState = state;
            }
        }

        public CullMode CullMode
        {
            get { return device.RasterizerState.CullMode; }
            set
            {
                if (value == CullMode) return;
                RasterizerState state = CopyRasterizer();
                state.CullMode = value;
                device.RasterizerState = state;
            }
        }

        public FillMode FillMode
        {
            get { return device.RasterizerState.FillMode; }
            set
            {
                if (value == FillMode) return;
                RasterizerState state = CopyRasterizer();
                state.FillMode = value;
                device.RasterizerState = state;
            }
        }

        private RasterizerState CopyRasterizer()
        {
            RasterizerState current = device.RasterizerState;
            RasterizerState state = new RasterizerState();
            state.CullMode = current.CullMode;
            state.FillMode = current.FillMode;
            state.MultiSampleAntiAlias = current.MultiSampleAntiAlias;
            state.DepthBias = current.DepthBias;
            state.SlopeScaleDepthBias = current.SlopeScaleDepthBias;
            state.ScissorTestEnable = current.ScissorTestEnable;
            state.DepthClipEnable = current.DepthClipEnable;
            return state;
        }
        #endregion

        #region depth
        public bool DepthBufferEnable
        {
            get { return device.DepthStencilState.DepthBufferEnable; }
            set
            {
                if (value == DepthBufferEnable) return;
                DepthStencilState state = CopyDepth();
                state.DepthBufferEnable = value;
                device.DepthStencilState = state;
            }
        }

        public bool DepthBufferWriteEnable
        {
            get { return device.DepthStencilState.DepthBufferWriteEnable; }
            set
            {
                if (value == DepthBufferWriteEnable) return;
                DepthStencilState state = CopyDepth();
                state.DepthBufferWriteEnable = value;
                device.DepthStencilState = state;
            }
        }

        public CompareFunction DepthBufferFunction
        {
            get { return device.DepthStencilState.DepthBufferFunction; }
            set
            {
                if (value == DepthBufferFunction) return;
                DepthStencilState state = CopyDepth();
                state.DepthBufferFunction = value;
                device.DepthStencilState = state;
            }
        }

        /// <summary>
        /// The code uses no stencil, so the copy leaves the stencil off.
        /// </summary>
        private DepthStencilState CopyDepth()
        {
            DepthStencilState current = device.DepthStencilState;
            DepthStencilState state = new DepthStencilState();
            state.DepthBufferEnable = current.DepthBufferEnable;
            state.DepthBufferWriteEnable = current.DepthBufferWriteEnable;
            state.DepthBufferFunction = current.DepthBufferFunction;
            return state;
        }
        #endregion

        #region blend
        public bool AlphaBlendEnable
        {
            get { return alphaBlendEnable; }
            set
            {
                alphaBlendEnable = value;
                ApplyBlend(device.BlendState.ColorWriteChannels);
            }
        }

        public Blend SourceBlend
        {
            get { return sourceBlend; }
            set
            {
                sourceBlend = value;
                ApplyBlend(device.BlendState.ColorWriteChannels);
            }
        }

        public Blend DestinationBlend
        {
            get { return destinationBlend; }
            set
            {
                destinationBlend = value;
                ApplyBlend(device.BlendState.ColorWriteChannels);
            }
        }

        public ColorWriteChannels ColorWriteChannels
        {
            get { return device.BlendState.ColorWriteChannels; }
            set { ApplyBlend(value); }
        }

        /// <summary>
        /// With blending off the source is written as it is (One, Zero). Alpha is blended like
        /// colour, as XNA 3.1 does while separate alpha blending is off.
        /// </summary>
        private void ApplyBlend(ColorWriteChannels channels)
        {
            Blend source = alphaBlendEnable ? sourceBlend : Blend.One;
            Blend destination = alphaBlendEnable ? destinationBlend : Blend.Zero;
            BlendState current = device.BlendState;
            if (current.ColorSourceBlend == source && current.ColorDestinationBlend == destination &&
                current.AlphaSourceBlend == source && current.AlphaDestinationBlend == destination &&
                current.ColorBlendFunction == BlendFunction.Add && current.AlphaBlendFunction == BlendFunction.Add &&
                current.ColorWriteChannels == channels)
                return;

            // Every blend change builds a fresh BlendState whose colour and alpha functions are
            // both Add, so a different blend function set on device.BlendState by other code is
            // replaced; in XNA 3.1, setting SourceBlend or DestinationBlend leaves the blend
            // function as it was.
            BlendState state = new BlendState();
            state.ColorSourceBlend = source;
            state.AlphaSourceBlend = source;
            state.ColorDestinationBlend = destination;
            state.AlphaDestinationBlend = destination;
            state.ColorWriteChannels = channels;
            state.BlendFactor = current.BlendFactor;
            state.MultiSampleMask = current.MultiSampleMask;
            device.BlendState = state;
        }
        #endregion

        #region alpha test
        public bool AlphaTestEnable { get; set; }

        public CompareFunction AlphaFunction { get; set; } = CompareFunction.Always;

        public int ReferenceAlpha { get; set; }
        #endregion
    }
}
