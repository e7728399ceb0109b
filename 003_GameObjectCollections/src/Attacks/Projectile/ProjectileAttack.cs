/*
 * A projectile attack groups a rigid body, an attack sphere and optional trail and final-explosion
 * particle machines into one collection. Launch places and orients the rigid body from a position,
 * a direction and an XZ path tangent, sets its collision rules and velocity, and connects the
 * sphere and the trail to it. OnCollisionBegin decides, from which body was hit and the energy of
 * any opposing projectile, whether to start disposal. BeginDispose fires the final explosion,
 * sound, vibration and camera shake, and sets DisposeLevel. Animate then steps DisposeLevel until
 * every part is finished, and then disposes or disables the collection. The binary constructor
 * reads fields in the same order that Write writes them.
 */
using System;
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;
using Base3DWrappers;
using System.IO;
using Utilities;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody;
using MadMan3DPhysics;
using MadMan3DPhysics.Primitives;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;

namespace GameObjectCollections.Attacks.Projectile {
    public class ProjectileAttack : BaseCollection, AttackInterface {
        #region Attack Collection Nodes
        /// <summary>
        /// The slot constants index NodeIndices, and the values stored there index CollectionNodes.
        /// A negative stored value marks an optional node as absent.
        /// </summary>
        const int NodeIndex_PM = 0;
        const int NodeIndex_FinalPM = 1;
        const int NodeIndex_RigidObj = 2;
        const int NodeIndex_AttackSphere = 3;
        /// <summary>
        /// Must stay equal to the number of slot constants above.
        /// </summary>
        protected override int NodeCount {
            get { return 4; }
        }
        int AttackSphereIndex { get { return NodeIndices[NodeIndex_AttackSphere]; } }
        int RigidObjIndex { get { return NodeIndices[NodeIndex_RigidObj]; } }
        int PMIndex { get { return NodeIndices[NodeIndex_PM]; } }
        int FinalPMIndex { get { return NodeIndices[NodeIndex_FinalPM]; } }
        protected GameEmptyPhysicsVolume AttackSphere {
            get { return (GameEmptyPhysicsVolume)CollectionNodes[AttackSphereIndex]; }
        }
        public GameRigidBody RigidObj {
            get { return (GameRigidBody)CollectionNodes[RigidObjIndex]; }
        }
        protected GameParticleMachine ParticleMachine {
            // Null when the slot holds a negative index, so every caller checks for null before
            // use.
            get { return PMIndex >= 0 ? (GameParticleMachine)CollectionNodes[PMIndex] : null; }
        }
        protected GameParticleMachine FinalExplosion {
            get { return FinalPMIndex >= 0 ? (GameParticleMachine)CollectionNodes[FinalPMIndex] : null; }
        }
        #endregion
        public float PowerMultiplyer = 1f;
        public float NonAttackCollisionTime = 0; //if 0, processed as a normal attack  
        public float LaunchTimer = 0;
        public float Speed = 1;
        public MatrixClass PMOffset;
        public MatrixClass AttackSphereOffset = MatrixClass.CreateFromIdentity();
        public MatrixClass FinalExplosionOffset;
        public int attackPower = 1;
        public VibroClass Vibrate;
        public CameraShakeClass CameraShake;
        public SoundWrapper FlyingSound;
        public SoundWrapper FinalSound;
        public bool DisposeOnCollision = true;
        public bool PenetrateZombies = false;
        /// <summary>
        /// A value of -1 means no countdown is running. The first hit on the rigid body sets it to
        /// NonAttackCollisionTime, and Animate counts it down while DisposeLevel is 0.
        /// </summary>
        float nonAttackCollisionTimer = -1;
        /// <summary>
        /// Remaining durability, reset from TotalEnergy on each launch and reduced by the power of
        /// opposing projectiles.
        /// </summary>
        int Energy;
        /// <summary>
        /// 0 means flying, 1 or 2 means BeginDispose(false) has run and the sphere is still live,
        /// and 3 means waiting for the final explosion to end.
        /// </summary>
        int DisposeLevel;
        /// <summary>
        /// The sign matters in collisions between projectiles: only a projectile with non-negative
        /// energy absorbs hits from one with negative energy.
        /// </summary>
        public int TotalEnergy = -1;
        internal AttackTeams attackTeam;
        #region Launch and Animation
        public void Launch(Vector3Class Position, Vector3Class Direction, Vector3Class XZPathTangent) {
            // Launches with no velocity offset.
            Launch(Position, Direction, 0, XZPathTangent);
        }
        public void Launch(Vector3Class Position, Vector3Class Direction, float VelocityOffset, Vector3Class XZPathTangent) {
            LaunchTimer = 0;
            DisposeLevel = 0;
            nonAttackCollisionTimer = -1;
            Energy = TotalEnergy;
            // Yaw comes from the path tangent. Pitch is measured on the reversed direction.
            float a2 = Rotation.Horizantal_Rotation(XZPathTangent);
            tempV.SetValue(Direction);
            tempV.Negate();
            float a3 = Rotation.Vertical_Rotation(tempV, GlobalTempValues.AnimateThread.TempVector3_1);
            tempV.SetValue(0, 1, 0);
            // Up crossed with the tangent gives a side vector. A direction leaning toward that
            // side mirrors the pitch, for example 0.3 becomes PI - 0.3, about 2.84.
            tempV.SetAs_Cross(tempV, XZPathTangent);
            Vector3Class.Dot(tempV, Direction, out temp);
            if (temp > 0) {
                a3 = Rotation.NormalizeAngle(FloatMath.PI - a3);
            }
            // Adds a half-turn roll when the tangent points toward positive Z.
            if (XZPathTangent.Z > 0) {
                tempM.SetAs_RotationZ(FloatMath.PI);
            } else {
                tempM.SetAs_RotationZ(0);
            }

            GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_RotationX(a3);
            GlobalTempValues.AnimateThread.TempMatrix_2.SetAs_RotationY(a2);
            GlobalTempValues.AnimateThread.TempMatrix_3.SetAs_Translation(Position);
            // The final transform multiplies roll, pitch, yaw and translation in that order. The
            // shared scratch matrices are overwritten here, so they hold nothing across calls.
            tempM.SetAs_Multiply(tempM, GlobalTempValues.AnimateThread.TempMatrix_1, GlobalTempValues.AnimateThread.TempMatrix_2, GlobalTempValues.AnimateThread.TempMatrix_3);

            RigidObj.SetNonScaledTransform(tempM);
            RigidObj.Enabled = true;
            RigidObj.PhysicsBody.DontCollideWithSameTopLevelParent = true;

            // With a non-attack window, the body takes part in physical contact so it can bounce
            // before the timer expires. Otherwise it neither pushes nor is pushed.
            if (NonAttackCollisionTime > 0) {
                RigidObj.PhysicsBody.AffectOtherBodies = true;
                RigidObj.PhysicsBody.AffectedByOtherBodies = true;
            } else {
                RigidObj.PhysicsBody.AffectOtherBodies = false;
                RigidObj.PhysicsBody.AffectedByOtherBodies = false;
            }
            
            RigidObj.PhysicsBody.SetBodyType(BodyTypes.Attack);
            // The rigid body collides only with visible environment bodies. Hits on other objects
            // arrive through the attack sphere.
            RigidObj.PhysicsBody.CollidableBodyTypes.Clear();
            RigidObj.PhysicsBody.CollidableBodyTypes.Add(BodyTypes.Environment);
            RigidObj.PhysicsBody.OnlyCollideWithVisible = true;
            ((RigidBody)RigidObj.PhysicsBody).Frozen = false;
            ((RigidBody)RigidObj.PhysicsBody).canSleep = false;


            VelocityOffset = 0;
            // Velocity is Direction scaled by Speed, so a unit direction with Speed 20 gives a
            // speed of 20.
            temp = VelocityOffset + Speed;
            tempV.SetAs_Multiply(Direction, ref temp);
            ((RigidBody)RigidObj.PhysicsBody).SetVelocity(tempV);

            AttackSphere.Enabled = true;
            // The sphere follows the rigid body through its connection sphere, shifted by
            // AttackSphereOffset.
            AttackSphere.Connect(RigidObj.GlobalConnectionSphere, AttackSphereOffset);
            AttackSphere.PhysicsBody.OnlyCollideWithVisible = true;

            if (ParticleMachine != null) {
                ParticleMachine.Enabled = true;
                ParticleMachine.Reset(true);
                // The trail is reset before it is connected so that it starts fresh at the new
                // launch point.
                ParticleMachine.Connect(RigidObj.GlobalConnectionSphere, PMOffset);
            }
            
            if (FlyingSound != null) {
                FlyingSound.Play(true, true);
            }

            VisibleCheck();
        }
        /// <summary>
        /// When the rigid body is no longer visible, its body and sphere are switched off and the
        /// trail stops. The projectile then ends once both particle machines are absent, disabled
        /// or dead.
        /// </summary>
        public override void Animate(float SecondsElapsed) {
            if (!Enabled) return;
            base.Animate(SecondsElapsed);
            LaunchTimer += SecondsElapsed;
            if (RigidObj.Enabled && !RigidObj.VisibleCheckResult) {
                RigidObj.Enabled = false;
                AttackSphere.Enabled = false;
                if (ParticleMachine != null) ParticleMachine.StopEmitting();
            }
            if (
                !RigidObj.Enabled &&
                (ParticleMachine == null || !ParticleMachine.Enabled || ParticleMachine.IsDead) &&
                (FinalExplosion == null || ! FinalExplosion.Enabled || FinalExplosion.IsDead)) {
                    if (DisposeOnCollision) Dispose();
                    else Enabled = false;
                    return;
            }
            switch (DisposeLevel) {
                // The sphere stays enabled until the next Animate after a non-immediate hit, which
                // gives it one frame to register targets before it is switched off.
                case 1:
                case 2:
                    AttackSphere.Enabled = false;
                    DisposeLevel = 3;
                    break;
                case 3:
                    // Waits here until the final explosion has finished.
                    if (FinalExplosion != null && !FinalExplosion.IsDead) break;
                 
                    if (DisposeOnCollision) Dispose();
                    else Enabled = false;
                    return;
                case 0:
                    // Example: with a window of 0.5 and steps of 0.2 seconds, the timer runs 0.5,
                    // 0.3, 0.1, -0.1, and disposal begins on the third step.
                    if (nonAttackCollisionTimer < 0) break;
                    nonAttackCollisionTimer -= SecondsElapsed;
                    if (nonAttackCollisionTimer >= 0) break;
                    BeginDispose(false);
                    break;
            }
        }
        #endregion
        #region Collision 
        /// <summary>
        /// Hits are ignored after disposal has begun and from objects under the same top-level
        /// parent.
        /// </summary>
        public override void OnCollisionBegin(Body HitBody, GameObjects.Entity.GameObject GameObject, ExtendableArray<ContactInfo> Info) {
            if (Disposed || !Enabled || DisposeLevel > 0) return;
            if (GameObject.TopLevelParent == TopLevelParent) return;
            if (HitBody == RigidObj.PhysicsBody) {
                // Two projectiles with the same energy sign pass through each other without
                // effect.
                if (GameObject.ParentObject is ProjectileAttack) {
                    if (((ProjectileAttack)GameObject.ParentObject).TotalEnergy < 0 && TotalEnergy >= 0) {
                        Energy -= ((ProjectileAttack)GameObject.ParentObject).attackPower;
                        if (Energy < 0) BeginDispose(true);
                    } else if (((ProjectileAttack)GameObject.ParentObject).TotalEnergy >= 0 && TotalEnergy < 0)
                        BeginDispose(true);
                    return;
                } else if (NonAttackCollisionTime > 0 && nonAttackCollisionTimer < 0) {
                    nonAttackCollisionTimer = NonAttackCollisionTime;
                    return;
                }
                BeginDispose(false);
                return;
            }
            // A hit on the attack sphere disposes at once.
            if (HitBody == AttackSphere.PhysicsBody) { BeginDispose(true); return; }
            // Only the rigid body and the sphere are expected to report collisions.
            throw new Exception("Projectile Logic Error asd8u98");
        }
        /// <summary>
        /// When Immediate is true, the sphere is switched off now and the one-frame grace in
        /// Animate is skipped.
        /// </summary>
        protected void BeginDispose(bool Immediate) {
            RigidObj.Enabled = false;
            if (FinalExplosion != null) {
                FinalExplosion.Enabled = true;
                FinalExplosion.Reset();
                // The explosion is placed where the rigid body stopped.
                FinalExplosion.SetPosition(RigidObj.Position);
            }

            if (ParticleMachine != null) ParticleMachine.StopEmitting();
            if (FlyingSound != null && FlyingSound.IsPlaying) FlyingSound.Stop();
            if (FinalSound != null) FinalSound.Play(false);
            if (Vibrate != null)
                GameInstance.Scene.Vibrate(Vibrate);
            if (CameraShake != null)
                GameInstance.Scene.CameraShake(CameraShake);
            if (Immediate) {
                AttackSphere.Enabled = false;
                DisposeLevel = 3;
                return;
            }
            DisposeLevel = 1;
        }
        public override void HitPhysicsBoundary() {
            // Through the Enabled setter this also runs Init, which switches off every node.
            Enabled = false;
        }
        #endregion
        #region Constructors
        public ProjectileAttack(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName) {
            // Fields are read in exactly the order Write emits them. Each optional object is
            // preceded by a presence flag.
            Speed = breader.ReadSingle();
            SerialUtilities.ReadMatrix(breader, AttackSphereOffset);
            PMOffset = SerialUtilities.ReadMatrix(breader);
            attackPower = breader.ReadInt32();
            FinalExplosionOffset = SerialUtilities.ReadMatrix(breader);
            NonAttackCollisionTime = breader.ReadSingle();
            if (breader.ReadBoolean()) Vibrate = new VibroClass(breader);
            if (breader.ReadBoolean()) CameraShake = new CameraShakeClass(breader);
            TotalEnergy = breader.ReadInt32();
            if (breader.ReadBoolean()) {
                FlyingSound = new SoundWrapper(breader, GameInstance);
                FlyingSound.DebugLoopTest();
            }
            if (breader.ReadBoolean()) FinalSound = new SoundWrapper(breader, GameInstance);
            PenetrateZombies = breader.ReadBoolean();
            // Leaves all nodes disabled until Launch.
            Init();
        }
        public override void Write(BinaryWriter bwriter) {
            base.Write(bwriter);
            bwriter.Write(Speed);
            SerialUtilities.Write(bwriter, AttackSphereOffset);
            SerialUtilities.Write(bwriter, PMOffset);
            bwriter.Write(attackPower);
            SerialUtilities.Write(bwriter, FinalExplosionOffset);
            bwriter.Write(NonAttackCollisionTime);
            if (Vibrate == null) bwriter.Write(false);
            else { bwriter.Write(true); Vibrate.Write(bwriter); }
            if (CameraShake == null) bwriter.Write(false);
            else { bwriter.Write(true); CameraShake.Write(bwriter); }
            bwriter.Write(TotalEnergy);
            if (FlyingSound == null) bwriter.Write(false);
            else { bwriter.Write(true); FlyingSound.Write(bwriter); }
            if (FinalSound == null) bwriter.Write(false);
            else { bwriter.Write(true); FinalSound.Write(bwriter); }
            bwriter.Write(PenetrateZombies);
        }

        public int AttackPower {
            // The product is truncated, so a power of 3 with a multiplier of 1.5 gives 4.
            get { return (int)(attackPower * PowerMultiplyer); }
        }

        public ProjectileAttack(GameInstance GameInstance, EntityNameStruct RigidBody, Primitive P)
            : base(GameInstance) {
            // Builds the sphere from the primitive P and adds the rigid body by its entity name.
            NodeIndices[NodeIndex_AttackSphere] = AddObject(AttackUtilities.CreateAttackSphere(GameInstance, P));
            NodeIndices[NodeIndex_RigidObj] = AddObject(GameItemTypes.None, RigidBody);
            Init();
        }
        private void Init() {
            AttackSphere.Enabled = false;
            RigidObj.Enabled = false;
            if (FinalExplosion != null) FinalExplosion.Enabled = false;
            if (ParticleMachine != null) ParticleMachine.Enabled = false;
            if (FlyingSound != null && FlyingSound.IsPlaying) {
                FlyingSound.Stop();
                FlyingSound.DebugLoopTest();
            }
        }
        public override bool Enabled {
            get {
                return base.Enabled;
            }
            // Init runs on every set, including true, so enabling leaves the nodes off. Launch
            // turns them back on.
            set {
                base.Enabled = value;
                Init();
            }
        }
        public override CollectionTypes CollectionType {
            get { return CollectionTypes.ProjectileAttack; }
        }
        public override void Dispose() {
            // When DisposeOnCollision is false, disposal goes ahead only if there is a parent and
            // that parent is already disposed. Otherwise the object stays reusable.
            if (!DisposeOnCollision && (ParentObject == null || !ParentObject.Disposed))
                return;
            if (FlyingSound != null) FlyingSound.Dispose();
            if (FinalSound != null) FinalSound.Dispose();
            base.Dispose();
        }
        public ProjectileAttack Clone() {
            // The clone is built from ItemName rather than from this instance's runtime state, and
            // Init leaves its nodes disabled.
            ProjectileAttack ret = (ProjectileAttack)BaseCollection.Create(GameInstance, ItemName, CollectionTypes.ProjectileAttack);
            ret.Init();
            return ret;
        }
        #endregion

        #region AttackInterface Members

        public AttackTeams AttackTeam {
            get { return attackTeam;}
        }

        #endregion
    }
}
