// Stands in for Xbox Live's GamerServicesComponent. The stand-in Guide needs no pumping, so the
// component only takes its place among the game's components.
namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }
}
