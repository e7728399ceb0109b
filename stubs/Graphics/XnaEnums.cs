// Stands in for the XNA 3.1 enums that MonoGame 3.8.3 lacks: MultiSampleType, CompilerOptions,
// VertexElementMethod, SwapEffect and DeviceType. Only the values the code uses are written.
namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Each value is its sample count, which is what MonoGame's MultiSampleCount takes.
    /// </summary>
    public enum MultiSampleType
    {
        None = 0,
        FourSamples = 4,
    }

    /// <summary>
    /// MonoGame loads effects that are already compiled, so there is nothing to choose.
    /// </summary>
    public enum CompilerOptions
    {
        None = 0,
    }

    public enum VertexElementMethod
    {
        Default = 0,
    }

    /// <summary>
    /// MonoGame picks the swap itself; the value is accepted and not handed on.
    /// </summary>
    public enum SwapEffect
    {
        Discard = 1,
    }

    public enum DeviceType
    {
        Hardware = 1,
    }
}
