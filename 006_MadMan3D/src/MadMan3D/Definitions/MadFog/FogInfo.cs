using System.IO;
using Base3DWrappers;
using Utilities;
using Microsoft.Xna.Framework;

namespace MadMan3D.Definitions.MadFog
{
    /// <summary>
    /// Distance fog: on or off, linear or exponential, its colour (brightened by Emmisive), the
    /// start and end distances and the densest it gets.
    /// </summary>
    public class FogInfo
    {
        public bool Enable = false;
        public bool Exponential = false;
        public ColorClass Color = ColorClass.CreateAs_White();
        public float Emmisive = 0;
        public float Start = 10;
        public float End = 100;
        public float MaxDensity = 1;

        public FogInfo()
        {
        }

        public FogInfo(BinaryReader breader)
        {
            Enable = breader.ReadBoolean();
            Exponential = breader.ReadBoolean();
            SerialUtilities.ReadColor(breader, Color);
            Emmisive = breader.ReadSingle();
            Start = breader.ReadSingle();
            End = breader.ReadSingle();
            MaxDensity = breader.ReadSingle();
        }

        public void Write(BinaryWriter bwriter)
        {
            bwriter.Write(Enable);
            bwriter.Write(Exponential);
            SerialUtilities.Write(bwriter, Color);
            bwriter.Write(Emmisive);
            bwriter.Write(Start);
            bwriter.Write(End);
            bwriter.Write(MaxDensity);
        }

        public void CopyFrom(FogInfo Source)
        {
            SetAsInterpolate(Source, Source, 0);
        }

        /// <summary>
        /// This becomes A at t = 0 and B at t = 1; the switches flip halfway.
        /// </summary>
        public void SetAsInterpolate(FogInfo A, FogInfo B, float t)
        {
            Enable = t < 0.5f ? A.Enable : B.Enable;
            Exponential = t < 0.5f ? A.Exponential : B.Exponential;
            Color.BaseColor = Microsoft.Xna.Framework.Color.Lerp(A.Color.BaseColor, B.Color.BaseColor, t);
            Emmisive = MathHelper.Lerp(A.Emmisive, B.Emmisive, t);
            Start = MathHelper.Lerp(A.Start, B.Start, t);
            End = MathHelper.Lerp(A.End, B.End, t);
            MaxDensity = MathHelper.Lerp(A.MaxDensity, B.MaxDensity, t);
        }
    }
}
