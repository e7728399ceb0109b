/*
 * Numbers every kind of game item, and adds static aliases that map other names onto those
 * numbers.
 */
namespace GameObjects
{
    public enum GameItemTypes
    {
        /// <summary>
        /// Each value is assigned explicitly, so reordering the members leaves their numbers
        /// unchanged.
        /// </summary>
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
        Level = 14,
        AvatarCollection = 15,
        Script = 16,
        Character = 17,
        ExtraObject = 18,
        Scene = 19,
        Accessory = 20,
        Weapon = 21,
        Physics = 22,
        Misc = 23,
        InteractiveObject = 24,
    }

    /// <summary>
    /// Other names the callers use for the types above. They are not enum members, so ToString
    /// (which names the item folders) always gives the name declared in the enum.
    /// </summary>
    public static class GameItemTypeNames
    {
        /// <summary>
        /// This is a C# extension block. Its static properties appear as members of GameItemTypes
        /// itself, so a caller can write GameItemTypes.Rigid and get RigidBody.
        /// </summary>
        extension(GameItemTypes)
        {
            // Seven aliases resolve to RigidBody, VisiblePhysicsEntity among them.
            public static GameItemTypes Rigid => GameItemTypes.RigidBody;
            public static GameItemTypes RigidEntity => GameItemTypes.RigidBody;
            public static GameItemTypes Static => GameItemTypes.RigidBody;
            public static GameItemTypes StaticMesh => GameItemTypes.RigidBody;
            public static GameItemTypes LevelGeometry => GameItemTypes.RigidBody;
            public static GameItemTypes Body => GameItemTypes.RigidBody;
            public static GameItemTypes VisiblePhysicsEntity => GameItemTypes.RigidBody;
            // Visible, PhysicsEntity and GameObject all resolve to AnimatedBody, not RigidBody.
            public static GameItemTypes Visible => GameItemTypes.AnimatedBody;
            public static GameItemTypes PhysicsEntity => GameItemTypes.AnimatedBody;
            public static GameItemTypes GameObject => GameItemTypes.AnimatedBody;
            // EmptyPhysicsVolume resolves to PhysicsVolume, and the next two aliases resolve to
            // ParticleMachine.
            public static GameItemTypes EmptyPhysicsVolume => GameItemTypes.PhysicsVolume;
            public static GameItemTypes PM => GameItemTypes.ParticleMachine;
            public static GameItemTypes ParticleMachine_01D => GameItemTypes.ParticleMachine;
            public static GameItemTypes BaseCollection => GameItemTypes.Collection;
            public static GameItemTypes ObjectSet => GameItemTypes.Collection;
            // None and Null both resolve to Void.
            public static GameItemTypes None => GameItemTypes.Void;
            public static GameItemTypes Null => GameItemTypes.Void;
        }
    }
}
