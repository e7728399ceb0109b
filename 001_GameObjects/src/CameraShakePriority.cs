/*
 * Ranks camera shakes from Low to High; Two is an alias with High's value.
 */
namespace GameObjects
{
    public enum CameraShakePriority
    {
        Low = 0,
        Mid = 1,
        High = 2,
        Two = High,
    }
}
