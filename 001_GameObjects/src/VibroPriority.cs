/*
 * Ranks vibrations; BallHit aliases Mid and Spike aliases High.
 */
namespace GameObjects
{
    public enum VibroPriority
    {
        Low = 0,
        Mid = 1,
        High = 2,
        Immediate = 3,
        BallHit = Mid,
        Spike = High,
    }
}
