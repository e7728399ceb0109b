/*
 * Lists the facial expressions that AvatarInterface.SetExpression accepts. Normal is an alias with
 * the same value as Neutral, the first member.
 */
namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody
{
    public enum AvatarExpressions
    {
        Neutral,
        Angry,
        Confused,
        Happy,
        Laughing,
        Sad,
        Shocked,
        Sleeping,
        Yawning,
        RaisedEyebrow,
        Joy1,
        PWND,
        Relax,
        Teeth,
        XTend,
        Snarl1,
        Snarl2,
        Snarl3,
        Snarl4,
        Normal = Neutral
    }
}
