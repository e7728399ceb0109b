// Stands in for XNA 3.1's EffectPool. MonoGame has no shared parameter pool: an effect built
// with this pool shares nothing with the others, so a shared parameter must be set on each effect.
namespace Microsoft.Xna.Framework.Graphics
{
    public class EffectPool
    {
    }
}
