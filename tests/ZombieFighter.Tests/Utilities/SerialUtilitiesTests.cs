/*
 * Writes one value of each supported type through SerialUtilities into a memory stream and reads
 * them back in the same order. The stream carries no type tags, so each read has to match the
 * write at the same position. A final check that the whole stream was consumed shows that every
 * writer and reader agree on byte length.
 */
using System.IO;
using Base3DWrappers;
using Utilities;
using Xunit;

namespace ZombieFighter.Tests.Utilities
{
    public class SerialUtilitiesTests
    {
        [Fact]
        public void WriteThenReadGivesBackTheSameValues()
        {
            MatrixClass Matrix = MatrixClass.CreateFromIdentity();
            Matrix.SetAs_RotationYawPitchRoll(0.3f, -1.2f, 2f);
            // M14 lies outside a plain rotation-and-translation matrix, so equality at the read
            // proves all sixteen entries round trip.
            Matrix.M41 = 5; Matrix.M14 = 0.25f;
            QuaternionClass Quaternion = new QuaternionClass(0.5f, -0.5f, 0.25f, 0.75f);
            ColorClass Color = new ColorClass(10, 20, 30, 40);
            // The empty string and the backslash check that strings survive the write and read
            // unchanged.
            string[] Names = { "Studio", "", "fur\\blue" };

            MemoryStream Stream = new MemoryStream();
            BinaryWriter bwriter = new BinaryWriter(Stream);
            bwriter.Write(Vector3Class.Create(1, -2, 3.5f));
            SerialUtilities.Write(bwriter, new Vector2Class(-4, 8));
            SerialUtilities.Write(bwriter, Matrix);
            SerialUtilities.Write(bwriter, Quaternion);
            SerialUtilities.Write(bwriter, Color);
            SerialUtilities.Write(bwriter, new[] { new Vector2Class(1, 2), new Vector2Class(3, 4) });
            SerialUtilities.Write(bwriter, new[] { true, false, true });
            SerialUtilities.Write(bwriter, new byte[] { 0, 255, 7 });
            SerialUtilities.Write(bwriter, new[] { -1, 0, int.MaxValue });
            SerialUtilities.Write(bwriter, Names);
            // Flushing pushes the buffered bytes into the stream before it is rewound and read.
            bwriter.Flush();

            Stream.Position = 0;
            BinaryReader breader = new BinaryReader(Stream);
            Assert.True(breader.ReadVector3() == Vector3Class.Create(1, -2, 3.5f));
            Vector2Class V2 = new Vector2Class();
            SerialUtilities.ReadVector2(breader, V2);
            Assert.True(V2 == new Vector2Class(-4, 8));
            Assert.True(SerialUtilities.ReadMatrix(breader) == Matrix);
            QuaternionClass Q = new QuaternionClass();
            SerialUtilities.ReadQuaternion(breader, Q);
            Assert.True(Q == Quaternion);
            ColorClass C = new ColorClass();
            SerialUtilities.ReadColor(breader, C);
            Assert.True(C == Color);
            Vector2Class[] V2s = SerialUtilities.ReadVector2Array(breader);
            Assert.True(V2s.Length == 2 && V2s[1] == new Vector2Class(3, 4));
            Assert.Equal(new[] { true, false, true }, SerialUtilities.ReadBoolArray(breader));
            Assert.Equal(new byte[] { 0, 255, 7 }, SerialUtilities.ReadByteArray(breader));
            Assert.Equal(new[] { -1, 0, int.MaxValue }, SerialUtilities.ReadIntArray(breader));
            Assert.Equal(Names, SerialUtilities.ReadStringArray(breader));
            // The reads ending exactly at the stream length mean no reader took too few or too
            // many bytes.
            Assert.Equal(Stream.Length, Stream.Position);
        }
    }
}
