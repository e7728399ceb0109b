/*
 * Vibrate returns an Int32 ID of the kind that KillVibrate accepts.
 */
using System;

namespace GameObjects
{
    public interface VibrateInterface
    {
        Int32 Vibrate(VibroClass VibroClass);

        void KillVibrate(Int32 VibroID);
    }
}
