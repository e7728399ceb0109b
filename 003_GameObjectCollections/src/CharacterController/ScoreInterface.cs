/*
 * Declares one callback that is handed the bubble involved in a score.
 */
using Base3DWrappers;

namespace GameObjectCollections.CharacterController
{
    public interface ScoreInterface
    {
        void OnScore(Bubble Bub);
    }
}
