/*
 * Stores one bone's animation keys as a single byte block and decodes individual floats from it on
 * demand. Write packs _StartTimes, _EndTimes and _Data back to back into ByteData, records where
 * the end times and data begin, and tags the stream with the byte order used. The BinaryReader
 * constructor restores the offsets and bytes. The Get methods read from ByteData, so they need
 * either a loaded stream or an earlier Write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Utilities;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure
{
    public class CompressedBone
    {
        public Int32 Count = -1;
        public Single Weight;
        private Byte[] ByteData;
        public Single[] _Data;
        public Single[] _StartTimes;
        public Single[] _EndTimes;
        private Int32 EndTimesOffset = -1;
        private Int32 DataOffset = -1;

        public Single currentWeight = 1.0f;
        public Int32 currentKeyFrame;
        public Single currentTime = -1.0f;

        public CompressedBone() { }

        public CompressedBone(BinaryReader breader)
        {
            Count = breader.ReadInt32();
            Weight = breader.ReadSingle();
            EndTimesOffset = breader.ReadInt32();
            DataOffset = breader.ReadInt32();
            // The flag is true when the stored bytes are little-endian. On a mismatch BitConverter
            // would decode every float wrongly, so loading throws instead.
            if (breader.ReadBoolean() != System.BitConverter.IsLittleEndian) throw new Exception("ani endian mismatch");
            ByteData = SerialUtilities.ReadByteArray(breader);
        }

        public void Write(BinaryWriter bwriter, bool SwitchEndian)
        {
            CreateByteArray(SwitchEndian);
            bwriter.Write(Count);
            bwriter.Write(Weight);
            bwriter.Write(EndTimesOffset);
            bwriter.Write(DataOffset);
            // With SwitchEndian set, the flag records the opposite of this machine's byte order,
            // which matches the reversed float bytes. The file then loads only on a machine of
            // that order.
            if (SwitchEndian)
            {
                bwriter.Write(!System.BitConverter.IsLittleEndian);
            }
            else
            {
                bwriter.Write(System.BitConverter.IsLittleEndian);
            }
            SerialUtilities.Write(bwriter, ByteData);
        }

        private void CreateByteArray(Boolean SwitchEndian)
        {
            // Example: 3 start times, 3 end times and 6 data values make 12 floats, or 48 bytes.
            // The end times then start at byte 12 and the data at byte 24.
            ByteData = new Byte[(_StartTimes.Length + _EndTimes.Length + _Data.Length) * sizeof(Single)];

            Int32 Current = 0;

            SubCreateByteArray(SwitchEndian, _StartTimes, ref Current);

            EndTimesOffset = Current;

            SubCreateByteArray(SwitchEndian, _EndTimes, ref Current);

            DataOffset = Current;

            SubCreateByteArray(SwitchEndian, _Data, ref Current);
        }

        private void SubCreateByteArray(Boolean SwitchEndian, Single[] CurrentArray, ref Int32 CurrentByte)
        {
            for (Int32 iter = 0; iter < CurrentArray.Length; iter++)
            {
                Byte[] ByteBuffer = System.BitConverter.GetBytes(CurrentArray[iter]);
                if (SwitchEndian) Array.Reverse(ByteBuffer);
                ByteBuffer.CopyTo(ByteData, CurrentByte);
                CurrentByte += sizeof(Single);
            }
        }

        public Single GetStartTime(Int32 Index)
        {
            return System.BitConverter.ToSingle(ByteData, (Index * 4));
        }

        public Single GetEndTime(Int32 Index)
        {
            return System.BitConverter.ToSingle(ByteData, (Index * 4) + EndTimesOffset);
        }

        public Single GetData(Int32 Index)
        {
            // With DataOffset 24, GetData(2) reads bytes 32 to 35.
            return System.BitConverter.ToSingle(ByteData, (Index * 4) + DataOffset);
        }
    }
}
