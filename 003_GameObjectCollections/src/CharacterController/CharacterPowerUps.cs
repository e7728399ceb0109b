namespace GameObjectCollections.CharacterController
{
    /// <summary>
    /// Point is the default value, 0.
    /// </summary>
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
    }
}
