namespace MadMan3D.Definitions
{
    /// <summary>
    /// Playback control of a video texture.
    /// </summary>
    public interface VideoTextureInterface
    {
        bool IsPlaying { get; }
        bool IsStopped { get; }
        void Play();
        void Stop();
    }
}
