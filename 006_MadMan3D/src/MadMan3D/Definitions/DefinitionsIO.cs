using System.IO;

namespace MadMan3D.Definitions
{
    /// <summary>
    /// The binary form of an optional name inside the definition files: a flag, then the string.
    /// </summary>
    internal static class DefinitionsIO
    {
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
