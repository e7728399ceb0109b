using System.IO;
using Base3DWrappers;
using Utilities;
using MadMan3D.Definitions.MadShaders;

namespace MadMan3D.Definitions.MadParticles
{
    /// <summary>
    /// How an emitter works: the shader each particle is drawn with (its AlphaSort picks the
    /// pass), the alpha a particle fades to over its life (below 0: no fading), the particle count
    /// of a burst (0 or less: emits for ever), the rate, life, start velocity and its random
    /// spread, the acceleration, and the size at birth and at death.
    /// </summary>
    public class ParticleMachineSettings
    {
        public ShaderInfo ParticleShader;
        public float MinAlpha;
        public int TotalParticleCount;
        internal float EmitRate, Lifetime, VelocitySpread, StartSize, EndSize;
        internal Vector3Class StartVelocity = Vector3Class.Create(), Acceleration = Vector3Class.Create();

        public ParticleMachineSettings(BinaryReader breader)
        {
            ParticleShader = new ShaderInfo(breader);
            MinAlpha = breader.ReadSingle();
            TotalParticleCount = breader.ReadInt32();
            EmitRate = breader.ReadSingle();
            Lifetime = breader.ReadSingle();
            VelocitySpread = breader.ReadSingle();
            StartSize = breader.ReadSingle();
            EndSize = breader.ReadSingle();
            SerialUtilities.ReadVector3(breader, StartVelocity);
            SerialUtilities.ReadVector3(breader, Acceleration);
        }

        public void Write(BinaryWriter bwriter)
        {
            ParticleShader.Write(bwriter);
            bwriter.Write(MinAlpha);
            bwriter.Write(TotalParticleCount);
            bwriter.Write(EmitRate);
            bwriter.Write(Lifetime);
            bwriter.Write(VelocitySpread);
            bwriter.Write(StartSize);
            bwriter.Write(EndSize);
            SerialUtilities.Write(bwriter, StartVelocity);
            SerialUtilities.Write(bwriter, Acceleration);
        }
    }
}
