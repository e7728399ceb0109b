using System.IO;
using Base3DWrappers;

namespace MadMan3D.Definitions
{
    /// <summary>
    /// The binary forms of the wrapper types inside the definition files: a vector is its floats
    /// in order, a colour its A, R, G, B bytes.
    /// </summary>
    internal static class DefinitionsIO
    {
        public static void Read(BinaryReader breader, Vector3Class Result)
        {
            Result.SetValue(breader.ReadSingle(), breader.ReadSingle(), breader.ReadSingle());
        }

        public static void Write(BinaryWriter bwriter, Vector3Class Value)
        {
            bwriter.Write(Value.X);
            bwriter.Write(Value.Y);
            bwriter.Write(Value.Z);
        }

        public static void Read(BinaryReader breader, ColorClass Result)
        {
            Result.SetValue(breader.ReadByte(), breader.ReadByte(), breader.ReadByte(), breader.ReadByte());
        }

        public static void Write(BinaryWriter bwriter, ColorClass Value)
        {
            bwriter.Write(Value.A);
            bwriter.Write(Value.R);
            bwriter.Write(Value.G);
            bwriter.Write(Value.B);
        }

        public static string ReadName(BinaryReader breader)
        {
            return breader.ReadBoolean() ? breader.ReadString() : null;
        }

        public static void WriteName(BinaryWriter bwriter, string Name)
        {
            bwriter.Write(Name != null);
            if (Name != null)
            {
                bwriter.Write(Name);
            }
        }
    }
}
