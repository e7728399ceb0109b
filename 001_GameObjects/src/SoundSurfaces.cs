/*
 * Enumerates sound surface kinds; None shares value 0 with Undefined.
 */
namespace GameObjects
{
    public enum SoundSurfaces
    {
        Undefined = 0,
        Pavement = 1,
        Dirt = 2,
        Wet = 3,
        Wood = 4,
        Metal = 5,
        None = Undefined
    }
}
