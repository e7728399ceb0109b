/*
 * Sound sources fill caller-supplied vectors with their current position and velocity.
 */
using Base3DWrappers;

namespace MadManWaveSound
{
    public interface PositionUpdateableSoundSource
    {
        void GetPosition(Vector3Class Result);
        void GetVelocity(Vector3Class Result);
    }
}
