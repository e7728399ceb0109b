using System.IO;

namespace MadMan3D.Definitions.MadFont
{
    /// <summary>
    /// A bitmap font: its texture, the ASCII range it holds laid out in Columns by
    /// LettersPerColumn cells, each letter's width factor, and the letter shader's offsets.
    /// </summary>
    public class FontInfo
    {
        public string FontTexture;
        public int AsciiAlphabetBegin, AsciiAlphabetEnd, Columns, LettersPerColumn;
        public float[] FontSpacing;
        public float Offset_Lower, Offset_Upper;

        public FontInfo(BinaryReader breader)
        {
            FontTexture = breader.ReadString();
            AsciiAlphabetBegin = breader.ReadInt32();
            AsciiAlphabetEnd = breader.ReadInt32();
            Columns = breader.ReadInt32();
            LettersPerColumn = breader.ReadInt32();
            FontSpacing = new float[breader.ReadInt32()];
            for (int i = 0; i < FontSpacing.Length; i++)
            {
                FontSpacing[i] = breader.ReadSingle();
            }
            Offset_Lower = breader.ReadSingle();
            Offset_Upper = breader.ReadSingle();
        }
    }
}
