using System.IO;
using Base3DWrappers;
using Utilities;
using Microsoft.Xna.Framework;

namespace MadMan3D.Definitions.MadDepthBlur
{
    /// <summary>
    /// Depth of field: the scene blurs with distance from the focus point (the camera itself when
    /// CameraIsFocusPoint is set), from Start to End, up to MaxBlur.
    /// </summary>
    public class DepthBlur
    {
        public bool Enable = false;
        public bool Exponential = false;
        public bool CameraIsFocusPoint = true;
        public Vector3Class FocusPoint = Vector3Class.Create(0, 0, 0);
        public float Start = 10;
        public float End = 100;
        public float MaxBlur = 1;

        public DepthBlur()
        {
        }

        public DepthBlur(BinaryReader breader)
        {
            Enable = breader.ReadBoolean();
            Exponential = breader.ReadBoolean();
            CameraIsFocusPoint = breader.ReadBoolean();
            SerialUtilities.ReadVector3(breader, FocusPoint);
            Start = breader.ReadSingle();
            End = breader.ReadSingle();
            MaxBlur = breader.ReadSingle();
        }

        public void Write(BinaryWriter bwriter)
        {
            bwriter.Write(Enable);
            bwriter.Write(Exponential);
            bwriter.Write(CameraIsFocusPoint);
            SerialUtilities.Write(bwriter, FocusPoint);
            bwriter.Write(Start);
            bwriter.Write(End);
            bwriter.Write(MaxBlur);
        }

        public void CopyFrom(DepthBlur Source)
        {
            SetAsInterpolate(Source, Source, 0);
        }

        /// <summary>
        /// This becomes A at t = 0 and B at t = 1; the switches flip halfway.
        /// </summary>
        public void SetAsInterpolate(DepthBlur A, DepthBlur B, float t)
        {
            Enable = t < 0.5f ? A.Enable : B.Enable;
            Exponential = t < 0.5f ? A.Exponential : B.Exponential;
            CameraIsFocusPoint = t < 0.5f ? A.CameraIsFocusPoint : B.CameraIsFocusPoint;
            FocusPoint.SetAs_Lerp(A.FocusPoint, B.FocusPoint, t);
            Start = MathHelper.Lerp(A.Start, B.Start, t);
            End = MathHelper.Lerp(A.End, B.End, t);
            MaxBlur = MathHelper.Lerp(A.MaxBlur, B.MaxBlur, t);
        }
    }
}
