/*
 * Lists bug ball round outcomes and rock avatar instrument roles; some role names alias earlier
 * values.
 */
namespace GameObjectCollections.CharacterController
{
    public enum BugBallVictoryTypes
    {
        Point,
        GamePoint,
        LosePoint,
        WonRound,
        WonGame,
        Loser,
    }
    public enum RockAvatarTypes
    {
        Guitar,
        Drums,
        Bass,
        Guitar2,
        Guitar1 = Guitar,
        Vocals = Guitar,
        GuitarAndBass2 = Guitar2,
    }
}
