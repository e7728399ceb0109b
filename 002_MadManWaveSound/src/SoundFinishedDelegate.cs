/*
 * Declares the parameterless callback run when a played sound finishes.
 */
namespace MadManWaveSound
{
    public delegate void SoundFinishedDelegate();
}
