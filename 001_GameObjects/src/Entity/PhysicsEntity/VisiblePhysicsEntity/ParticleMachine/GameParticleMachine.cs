/*
 * Runs a particle entity that owns an array of emitters, each built from serialized settings.
 * Every instance registers itself in a static list under a lock. While the particle-thread flag is
 * set, ParticleMachineAnimationThread animates the registered instances that are enabled and
 * visible (or requested, or set to animate anyway). It drops disposed ones by refilling Keepers
 * and swapping the two lists. While the flag is clear, each instance animates its own emitters in
 * Animate. When an instance goes out of view, its particles are flushed and VisibleRequest keeps
 * it animating until every emitter reports reset, after which it counts as visible again.
 */
using System;
using System.IO;
using System.Threading;
using MadMan3DPhysics;
using MadMan3DPhysics.Primitives;
using MadMan3D.Definitions.MadParticles;
using Base3DWrappers;
using MadMan3D.Definitions.MadShaders;
using Utilities;
using Microsoft.Xna.Framework.Graphics;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine
{
    public class GameParticleMachine : GameVisiblePhysicsEntity
    {
        #region Statics
        /// <summary>
        /// The getter returns the capacity of the backing array, not the number of registered
        /// instances. The setter resizes both lists under the lock.
        /// </summary>
        public static int ParticleMachineCount
        {
            get { return ParticleMachines.BaseArray.Length; }
            set
            {
                lock (ParticleMachinesLock)
                {
                    ParticleMachines.SetBaseSize(value);
                    Keepers.SetBaseSize(value);
                }
            }
        }
        /// <summary>
        /// Set only by BeginParticleAnimationThread and cleared by KillParticleAnimationThread.
        /// Starting twice without a kill throws an exception.
        /// </summary>
        static bool ParticleThreadActive = false;
        static readonly object ParticleMachinesLock = new object();
        static ExtendableArray<GameParticleMachine> ParticleMachines = new ExtendableArray<GameParticleMachine>();
        static ExtendableArray<GameParticleMachine> Keepers = new ExtendableArray<GameParticleMachine>();

        /// <summary>
        /// Each call clears Keepers, animates the instances that qualify and keeps those not yet
        /// disposed, then swaps the lists. A disposed instance has an empty emitter array, so
        /// animating it does nothing before it is dropped.
        /// </summary>
        public static void ParticleMachineAnimationThread(float SecondsElapsed)
        {
            ExtendableArray<GameParticleMachine> TempLevels;

            lock (ParticleMachinesLock)
            {
                Keepers.Clear();

                for (int index = 0; index < ParticleMachines.Count; index++)
                {

                    if (ParticleMachines[index].Enabled)
                    {
                        if (ParticleMachines[index].VisibleCheckResult || ParticleMachines[index].VisibleRequest || ParticleMachines[index].AnimateIfNotVisible)
                        {
                            ParticleMachines[index].ThreadedAnimate(SecondsElapsed);
                        }
                    }

                    if (ParticleMachines[index].Disposed == false)
                    {
                        Keepers.Add(ParticleMachines[index]);
                    }
                }
                TempLevels = ParticleMachines;
                ParticleMachines = Keepers;
                Keepers = TempLevels;
            }
        }

        /// <summary>
        /// Same filter and swap, without animating, for use when the particle thread is not
        /// sweeping.
        /// </summary>
        public static void ClearDisposed()
        {
            ExtendableArray<GameParticleMachine> TempLevels;
            lock (ParticleMachinesLock)
            {
                Keepers.ClearAndNull();

                for (int index = 0; index < ParticleMachines.Count; index++)
                {
                    if (ParticleMachines[index].Disposed == false)
                    {
                        Keepers.Add(ParticleMachines[index]);
                    }
                }
                TempLevels = ParticleMachines;
                ParticleMachines = Keepers;
                Keepers = TempLevels;
                Keepers.ClearAndNull();
            }
        }

        public static void BeginParticleAnimationThread()
        {
            if (ParticleThreadActive)
            {
                throw new Exception("Double Start :Particle Animation Thread");
            }
            ParticleThreadActive = true;
        }

        public static void KillParticleAnimationThread()
        {
            ParticleThreadActive = false;
        }
        #endregion

        /// <summary>
        /// Registers the instance and sizes Keepers to the registered list's backing length, so a
        /// later refill has room for every instance.
        /// </summary>
        void Init()
        {
            lock (ParticleMachinesLock)
            {
                ParticleMachines.Add(this);
                Keepers.SetLength(ParticleMachines.BaseArray.Length);
                Keepers.Clear();
            }
        }

        bool EmittersEnabled = true;
        /// <summary>
        /// Set by a reset or flush that asks for visibility. It keeps the instance animating and
        /// not dead until every emitter reports reset.
        /// </summary>
        bool VisibleRequest = false;
        MatrixClass RenderTempM = MatrixClass.CreateFromIdentity();
        public bool FlushParticlesOnNotVisible = true;
        public bool AnimateIfNotVisible = false;

        protected MadMan3D.Definitions.MadParticles.ParticleMachine[] Machines;

        /// <summary>
        /// The instance stays in the static list until it is disposed and a later sweep removes it.
        /// </summary>
        protected GameParticleMachine(GameInstance GameInstance)
            : base(GameInstance)
        {
            PhysicsBody.EmptyOverride = true;
            Init();
        }

        protected GameParticleMachine(GameParticleMachine BaseBody)
            : base(BaseBody)
        {
            // The copy builds its own emitters from the source's settings, so each instance
            // animates, draws and disposes only its own.
            Machines = new MadMan3D.Definitions.MadParticles.ParticleMachine[BaseBody.Machines.Length];
            for (int i = 0; i < Machines.Length; i++)
            {
                Machines[i] = new MadMan3D.Definitions.MadParticles.ParticleMachine(ItemName.GetString() + i, GameInstance.RenderController, BaseBody.Machines[i].Settings);
            }
            Init();
        }

        /// <summary>
        /// Reads an Int32 emitter count, then one settings block per emitter. Each emitter is named
        /// from the item name plus its index, so an item "Fire" gets "Fire0", "Fire1" and so on.
        /// </summary>
        public GameParticleMachine(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)

        {
            Machines = new MadMan3D.Definitions.MadParticles.ParticleMachine[breader.ReadInt32()];
            for (int i = 0; i < Machines.Length; i++)
            {
                ParticleMachineSettings Settings = new ParticleMachineSettings(breader);
                Machines[i] = new MadMan3D.Definitions.MadParticles.ParticleMachine(ItemName.GetString() + i, GameInstance.RenderController, Settings);
            }
            Init();
        }

        /// <summary>
        /// Writes the count and then each emitter's settings, mirroring the reading constructor.
        /// </summary>
        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write(Machines.Length);
            for (int i = 0; i < Machines.Length; i++)
            {
                Machines[i].Settings.Write(bwriter);
            }
        }

        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.ParticleMachine; }
        }

        public override void Draw(DrawOrder Level)
        {
            Draw(false, -1, Level);
        }

        /// <summary>
        /// A SelectedEmitter below zero draws every emitter; otherwise only that index is drawn.
        /// Each emitter is drawn only at its own shader's AlphaSort level, using the body's current
        /// non-scaled transform.
        /// </summary>
        public void Draw(bool DrawWireFrame, int SelectedEmitter, DrawOrder Level)
        {
            for (int i = 0; i < Machines.Length; i++)
            {
                if (SelectedEmitter < 0 || SelectedEmitter == i)
                {
                    if (Machines[i].Settings.ParticleShader.AlphaSort == Level)
                    {
                        (PhysicsBody as RigidBody).GetNonScaledTransform(RenderTempM);
                        Machines[i].Draw(this.GameInstance.RenderController, RenderTempM);
                    }
                }
            }
        }

        /// <summary>
        /// Only clears the flag, which is passed to each emitter's Animate and IsDead.
        /// </summary>
        public void StopEmitting()
        {
            EmittersEnabled = false;
        }

        public void StartEmitting()
        {
            EmittersEnabled = true;
        }

        public bool IsEmitting
        {
            get { return EmittersEnabled; }
        }

        /// <summary>
        /// Emitters are animated here only while the particle-thread flag is clear. A pending
        /// VisibleRequest ends once every emitter reports IsReset, and the instance is then marked
        /// visible.
        /// </summary>
        public override void Animate(float ElapsedTimeInSeconds)
        {
            base.Animate(ElapsedTimeInSeconds);
            if (ParticleThreadActive == false)
            {
                ThreadedAnimate(ElapsedTimeInSeconds);
            }
            if (VisibleRequest)
            {
                bool IsReset = true;
                for (int i = 0; i < Machines.Length; i++)
                {
                    if (!Machines[i].IsReset)
                    {
                        IsReset = false;
                        break;
                    }
                }
                if (IsReset)
                {
                    VisibleRequest = false;
                    VisibleCheckResult = true;
                }
            }
        }

        /// <summary>
        /// Enabling also turns emitting back on; disabling leaves the emit flag as it is.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
                if (value)
                {
                    EmittersEnabled = true;
                }
            }
        }

        /// <summary>
        /// True only when no VisibleRequest is pending and every emitter reports dead. An instance
        /// with no emitters, such as one that has been disposed, is dead.
        /// </summary>
        public bool IsDead
        {
            get
            {
                if (VisibleRequest)
                {
                    return false;
                }
                for (int i = 0; i < Machines.Length; i++)
                {
                    if (!Machines[i].IsDead(EmittersEnabled))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public override void Reset()
        {
            Reset(false);
        }

        /// <summary>
        /// Turns emitting back on and resets every emitter. VisibleAfterReset becomes the pending
        /// visibility request.
        /// </summary>
        public void Reset(bool VisibleAfterReset)
        {
            EmittersEnabled = true;
            VisibleRequest = VisibleAfterReset;
            for (int i = 0; i < Machines.Length; i++)
            {
                Machines[i].Reset();
            }
        }

        public void SoftReset()
        {
            for (int i = 0; i < Machines.Length; i++)
            {
                Machines[i].SoftReset();
            }
        }

        /// <summary>
        /// Replaces the emitters with an empty array after disposing them, so later loops over
        /// Machines do nothing.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            for (int i = 0; i < Machines.Length; i++)
            {
                Machines[i].Dispose(this.GameInstance.RenderController);
            }

            Machines = new MadMan3D.Definitions.MadParticles.ParticleMachine[0];
        }

        public override bool UseDrawOrder(DrawOrder DrawOrder)
        {
            for (int i = 0; i < Machines.Length; i++)
            {
                if (Machines[i].Enabled && !Machines[i].IsDead(EmittersEnabled))
                {
                    if (Machines[i].Settings.ParticleShader.AlphaSort == DrawOrder)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when any live, enabled emitter has a MinAlpha of zero or more.
        /// </summary>
        public override bool IsAlphaBlended
        {
            get
            {
                for (int i = 0; i < Machines.Length; i++)
                {
                    if (Machines[i].Enabled && !Machines[i].IsDead(EmittersEnabled))
                    {
                        if (Machines[i].Settings.MinAlpha >= 0)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public override bool IsShadowed
        {
            get
            {
                return false;
            }
        }

        public override void SetAlpha(float Alpha)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Flushes only when the instance changes from visible to not visible and
        /// FlushParticlesOnNotVisible is set. Passing true sets VisibleRequest, so animation goes
        /// on until the emitters have reset.
        /// </summary>
        public override void VisibleCheck()
        {
            bool WasVisible = VisibleCheckResult;

            base.VisibleCheck();

            if (WasVisible && VisibleCheckResult == false)
            {
                if (FlushParticlesOnNotVisible == true)
                {
                    FlushParticles(true);

                }
            }
        }

        public void FlushParticles(bool VisibleAfterFlush)
        {
            VisibleRequest = VisibleAfterFlush;
            for (int i = 0; i < Machines.Length; i++)
            {
                Machines[i].FlushParticles();
            }

        }

        /// <summary>
        /// True when no living emitter has a positive TotalParticleCount, which includes the case
        /// of no living emitters at all.
        /// </summary>
        public bool IsInInfinitePhase
        {
            get
            {
                for (int i = 0; i < Machines.Length; i++)
                {
                    if (!Machines[i].IsDead(EmittersEnabled))
                    {
                        if (Machines[i].Settings.TotalParticleCount > 0)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        public override bool DoAnimate
        {
            get
            {
                return !IsDead;
            }
        }

        /// <summary>
        /// An emitter runs when the entity is enabled and any of these holds: it is visible, a
        /// visibility request is pending, it has a positive TotalParticleCount, or
        /// AnimateIfNotVisible is set. Emitters with a positive particle count therefore keep
        /// running while out of view.
        /// </summary>
        private void ThreadedAnimate(float SecondsElapsed)
        {
            for (int i = 0; i < Machines.Length; i++)
            {
                Machines[i].Enabled = this.Enabled && (VisibleCheckResult || VisibleRequest || Machines[i].Settings.TotalParticleCount > 0 || AnimateIfNotVisible);

                Machines[i].Animate(SecondsElapsed, this.GameInstance.RenderController.Camera, NonScaledTransform, EmittersEnabled);
            }        
        }
    }
}
