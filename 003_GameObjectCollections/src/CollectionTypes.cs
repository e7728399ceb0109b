/*
 * Numbers the categories of game object collections, covering levels, characters, attacks,
 * enemies, volumes and bubbles.
 */
using GameObjects;
using GameObjectCollections.CharacterController;

namespace GameObjectCollections
{
    public enum CollectionTypes
    {
        Accessory,
        Level = 2,
        Character,
        CutScene,
        Gun,
        ProjectileAttack,
        BombAttack,
        /// <summary>
        /// The explicit values leave 1 and 8 unused: Accessory is 0, Level is 2, and counting goes
        /// on to BombAttack at 7; LevelPath restarts at 9, so Turret is 10. Inserting a member
        /// shifts every later number.
        /// </summary>
        LevelPath = 9,
        Turret,
        Menu,
        Zombie,
        EnemyWrapper,
        LevelCamera,
        MovingPlatform,
        MasterMind,
        LevelMusic,
        BossZombie,
        MeleeAttack,
        BotBoss,
        PowerUp,
        ZombieSpeechBubbles,
        DeathVolume,
        DestructablePhysicsObject,
        ComplexCollection,
        InteractiveVolume,
        ImageWarp,
        Bubble,
        Thorn,
        BubbleCollection,
        LookerBug,
        Runtime_Level,
        PMGroup,
    }
}
