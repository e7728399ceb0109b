/*
 * Declares what an attack exposes, its power and its team, and the team values it can take.
 */
using GameObjects;
using GameObjects.Entity.PhysicsEntity;

namespace GameObjectCollections.Attacks
{
    #region Interfaces
    public interface AttackInterface
    {
        int AttackPower { get; }
        AttackTeams AttackTeam { get; }
    }
    #endregion

    public enum AttackTeams
    {
        None,
        GoodGuys,
        BadGuys,
    }
}
