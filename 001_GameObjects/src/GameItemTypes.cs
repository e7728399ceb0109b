namespace GameObjects
{
    /// <summary>
    /// Numbers are explicit so each type keeps its value when entries are added.
    /// </summary>
    public enum GameItemTypes
    {
        RigidBody = 0,
        AnimatedBody = 1,
        ParticleMachine = 2,
        PhysicsVolume = 3,
        Collection = 4,
        Camera = 5,
        SkyBox = 6,
        Light = 7,
        SplatterEntity = 8,
        Sound = 9,
        Animation = 10,
        Font = 11,
        Void = 12,
        ReflectionPlane = 13,
    }
}
