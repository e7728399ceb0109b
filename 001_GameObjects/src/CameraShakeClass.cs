/*
 * Holds camera shake settings as public fields and serializes them in a fixed binary order: five
 * singles, then the priority as one byte. The BinaryReader constructor reads the fields in the
 * same order that Write emits them, so the two must change together. Copy overwrites every field
 * from another instance, including Priority.
 */
using System;
using System.IO;

namespace GameObjects
{
    public class CameraShakeClass
    {
        public Single Duration = -1;
        public Single Cycle_Vertical = 60;
        public Single Amplitude_Vertical = .01f;
        public Single Cycle_Horizantal = 60;
        public Single Amplitude_Horizantal = 0;

        public CameraShakePriority Priority = CameraShakePriority.Low;

        public CameraShakeClass() { }

        public void Write(BinaryWriter bwriter)
        {
            bwriter.Write(Duration);
            bwriter.Write(Cycle_Vertical);
            bwriter.Write(Amplitude_Vertical);
            bwriter.Write(Cycle_Horizantal);
            bwriter.Write(Amplitude_Horizantal);
            // Priority is narrowed to a Byte, and the declared values 0 to 2 fit in it.
            bwriter.Write((Byte)Priority);
        }

        public CameraShakeClass(BinaryReader breader)
        {
            Duration = breader.ReadSingle();
            Cycle_Vertical = breader.ReadSingle();
            Amplitude_Vertical = breader.ReadSingle();
            Cycle_Horizantal = breader.ReadSingle();
            Amplitude_Horizantal = breader.ReadSingle();
            Priority = (CameraShakePriority)breader.ReadByte();
        }

        public void Copy(CameraShakeClass CamShake)
        {
            Duration = CamShake.Duration;
            Cycle_Vertical = CamShake.Cycle_Vertical;
            Amplitude_Vertical = CamShake.Amplitude_Vertical;
            Cycle_Horizantal = CamShake.Cycle_Horizantal;
            Amplitude_Horizantal = CamShake.Amplitude_Horizantal;
            Priority = CamShake.Priority;
        }
    }
}
