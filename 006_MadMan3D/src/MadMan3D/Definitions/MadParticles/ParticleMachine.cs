using System;
using System.Collections.Generic;
using Base3DWrappers;
using MadMan3D.Definitions.MadCamera;
using MadMan3D.Definitions.MadShaders;
using Microsoft.Xna.Framework;

namespace MadMan3D.Definitions.MadParticles
{
    /// <summary>
    /// One emitter. Particles live in the emitter's own space, are born at its origin, move with
    /// their velocity and the acceleration, grow or shrink, fade when MinAlpha is set, and die
    /// after Lifetime. Each is drawn as a quad turned to the camera.
    /// </summary>
    public class ParticleMachine
    {
        private struct Particle
        {
            public Vector3 Position, Velocity;
            public float Age;
        }

        /// <summary>
        /// The most particles one emitter keeps alive, and the number of emitters in the world, as
        /// the level states them.
        /// </summary>
        public static int MaxParticleCount = 256, WorldCount;

        public ParticleMachineSettings Settings;
        public bool Enabled = true;

        private ShaderInfo Shader;
        private List<Particle> Particles = new List<Particle>();
        private int EmittedCount;
        private float EmitTimer;
        private bool isReset = true;
        private Random Random;
        private Matrix CameraFacing = Matrix.Identity;
        private MatrixClass ParticleWorld = MatrixClass.Create();

        public ParticleMachine(string Name, RenderControllerInterface RenderController, ParticleMachineSettings Settings)
        {
            this.Settings = Settings;
            Random = new Random(Name.GetHashCode());
            Shader = new ShaderInfo(Settings.ParticleShader, true, RenderController);
        }

        public bool IsReset { get { return isReset; } }

        /// <summary>
        /// Dead when no particle is left and nothing more will be emitted: the emitters are off
        /// or the burst is spent.
        /// </summary>
        public bool IsDead(bool EmittersEnabled)
        {
            bool BurstSpent = Settings.TotalParticleCount > 0 && EmittedCount >= Settings.TotalParticleCount;
            return Particles.Count == 0 && (!EmittersEnabled || BurstSpent);
        }

        public void Animate(float Seconds, RenderCameraManager Camera, MatrixClass Transform, bool EmittersEnabled)
        {
            if (!Enabled)
            {
                return;
            }
            isReset = false;
            Matrix ToLocal = Matrix.Invert(Transform.BaseMatrix);
            CameraFacing = Matrix.Invert(Camera.View.BaseMatrix) * ToLocal;
            CameraFacing.Translation = Vector3.Zero;

            for (int i = Particles.Count - 1; i >= 0; i--)
            {
                Particle p = Particles[i];
                p.Age += Seconds;
                p.Velocity += Settings.Acceleration.BaseVector * Seconds;
                p.Position += p.Velocity * Seconds;
                if (p.Age >= Settings.Lifetime) Particles.RemoveAt(i);
                else Particles[i] = p;
            }

            if (!EmittersEnabled)
            {
                return;
            }
            EmitTimer += Seconds * Settings.EmitRate;
            while (EmitTimer >= 1 && Particles.Count < MaxParticleCount
                && (Settings.TotalParticleCount <= 0 || EmittedCount < Settings.TotalParticleCount))
            {
                EmitTimer -= 1;
                EmittedCount++;
                Vector3 Spread = new Vector3((float)Random.NextDouble() - 0.5f, (float)Random.NextDouble() - 0.5f, (float)Random.NextDouble() - 0.5f);
                Particles.Add(new Particle { Velocity = Settings.StartVelocity.BaseVector + Spread * 2 * Settings.VelocitySpread });
            }
            EmitTimer = Math.Min(EmitTimer, 1);
        }

        public void Draw(RenderControllerInterface RenderController, MatrixClass World)
        {
            foreach (Particle p in Particles)
            {
                float Life = Settings.Lifetime > 0 ? p.Age / Settings.Lifetime : 0;
                float Size = MathHelper.Lerp(Settings.StartSize, Settings.EndSize, Life);
                ParticleWorld.BaseMatrix = Matrix.CreateScale(Size) * CameraFacing * Matrix.CreateTranslation(p.Position) * World.BaseMatrix;
                if (Settings.MinAlpha >= 0)
                {
                    Shader.Alpha = MathHelper.Lerp(1, Settings.MinAlpha, Life);
                }
                Shader.AlphaUpdate = true;
                Shader.WorldUpdate = true;
                RenderController.Render(Shader, ParticleWorld);
            }
        }

        public void Reset()
        {
            Particles.Clear();
            SoftReset();
            isReset = true;
        }

        /// <summary>
        /// Starts emitting afresh and keeps the particles already alive.
        /// </summary>
        public void SoftReset()
        {
            EmittedCount = 0;
            EmitTimer = 0;
        }

        public void FlushParticles()
        {
            Particles.Clear();
        }

        public void Dispose(RenderControllerInterface RenderController)
        {
            Particles.Clear();
            Shader.Dispose(RenderController);
        }
    }
}
