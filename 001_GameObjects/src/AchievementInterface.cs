/*
 * Declares a callback for reaching an achievement, taking a value from the Achievements enum,
 * which has one member.
 */
namespace GameObjects
{
    public interface AchievementInterface
    {
        void AchievementReached(Achievements Achievement);
    }

    public enum Achievements
    {
        Smile_You_Son_Of_A
    }
}
