/*
 * A breakable object built from fixed node slots (initial and final rigid bodies, three particle
 * machines, a splatter, a power-up and an attack sphere) plus a list of extra rigid bodies. It
 * moves through Modes in this order: Initial, then Destroy_A when Destroy runs, then Destroy_B
 * when the EventTimer fires OnSwitch after ItemSwitchTime, and back to Initial through Repair,
 * either from the respawn countdown in Animate or from Reset. Destroy is reached in two ways: hits
 * from Damages bodies wear Energy down to zero, or a locked body reports an impact above
 * MinimumImpact through LockCheck. SetUp freeze-locks the extra rigid bodies to this object and
 * Destroy unlocks them. The reading constructor and Write must keep exactly the same field order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Base3DWrappers;
using Utilities;

using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.SplatterEntity;

using MadMan3DPhysics;
using GameObjectCollections.Attacks;
using GameObjectCollections.PowerUp;

using MadMan3D.Definitions;


namespace GameObjectCollections.InteractiveObjects
{
    public class DestructablePhysicsObject : BaseCollection,AttackInterface, LockInterface
    {
        protected enum Modes { Initial, Destroy_A, Destroy_B, Deactivated  };
        /// <summary>
        /// Positions in CollectionNodes of the extra rigid bodies. The RemoveObject override keeps
        /// them in step when nodes are removed.
        /// </summary>
        public int[] RigidObjIndices = new int[0];
        /// <summary>
        /// Slot numbers looked up in NodeIndices. A negative NodeIndices entry means the slot is
        /// empty, and the getters below then return null.
        /// </summary>
        private const int NodeIndex_InitialRigidObj=0;
        private const int NodeIndex_FinalRigidObj=1;
        private const int NodeIndex_DestroyPM=2;
        private const int NodeIndex_PostDestroyPM=3;
        private const int NodeIndex_DamagePM=4;
        private const int NodeIndex_Splatter = 5;
        private const int NodeIndex_PowerUp = 6;
        private const int NodeIndex_AttackSphere = 7;
        /// <summary>
        /// Compared with the closing speed times the other body's mass in LockCheck. A value of
        /// zero or less turns impact destruction off.
        /// </summary>
        public float MinimumImpact;
        public MatrixClass DestroyParticleOffset = MatrixClass.CreateFromIdentity();
        public SoundWrapper DamageSound;
        public SoundWrapper DestroySound;
        public MatrixClass PostDestroyParticleOffset = MatrixClass.CreateFromIdentity();
        public SoundWrapper PostDestroySound;
        /// <summary>
        /// AttackBeginTime is the delay from Destroy until the attack sphere turns on.
        /// ItemSwitchTime is the delay from Destroy until OnSwitch swaps the bodies.
        /// </summary>
        public float AttackBeginTime;
        public float ItemSwitchTime;
        public VibroClass Vibrate;
        public CameraShakeClass CameraShake;
        public MatrixClass PowerUpOffset = MatrixClass.Create();
        public Vector3Class PowerUpVelocity = Vector3Class.Create();
        /// <summary>
        /// Counts down only in Destroy_B. A RespawnTime of zero or less means the object never
        /// repairs itself.
        /// </summary>
        protected float RespawnTimer;
        public float RespawnTime = -1f;
        /// <summary>
        /// Energy is not stored on its own. The Energy setter raises InitialEnergy to any larger
        /// value it is given.
        /// </summary>
        public int InitialEnergy = 1;
        private int currentEnergy = 1;
        public int attackPower = 1;
        public MatrixClass AttackSphereOffset=MatrixClass.CreateFromIdentity();
        public float AttackDuration=1f;
        protected Modes Mode;
        /// <summary>
        /// Energy is assigned through the property, so a stored value of 3 also lifts InitialEnergy
        /// from 1 to 3.
        /// </summary>
        public DestructablePhysicsObject(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName) : base(GameInstance,breader,ItemName)
        {
            RigidObjIndices = SerialUtilities.ReadIntArray(breader);
            MinimumImpact = breader.ReadSingle();
            SerialUtilities.ReadMatrix(breader, DestroyParticleOffset);
            SerialUtilities.ReadMatrix(breader, PostDestroyParticleOffset);
            Energy = breader.ReadInt32();
            DamageSound = new SoundWrapper(breader,GameInstance);
            DestroySound = new SoundWrapper(breader, GameInstance);
            PostDestroySound = new SoundWrapper(breader, GameInstance);
            SerialUtilities.ReadMatrix(breader, AttackSphereOffset);
            AttackDuration = breader.ReadSingle();
            attackPower = breader.ReadInt32();
            AttackBeginTime = breader.ReadSingle();
            ItemSwitchTime = breader.ReadSingle();
            // Optional parts are preceded by a presence flag written by Write.
            if (breader.ReadBoolean()) { Vibrate = new VibroClass(breader); }
            if (breader.ReadBoolean()) { CameraShake = new CameraShakeClass(breader); }
            SerialUtilities.ReadMatrix(breader, PowerUpOffset);
            SerialUtilities.ReadVector3(breader, PowerUpVelocity);
            RespawnTime = breader.ReadSingle();
            
            Init();
        }
        /// <summary>
        /// The field order must match the reading constructor exactly, or every later value is read
        /// from the wrong place.
        /// </summary>
        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            SerialUtilities.Write(bwriter, RigidObjIndices);
            bwriter.Write(MinimumImpact);
            SerialUtilities.Write(bwriter, DestroyParticleOffset);
            SerialUtilities.Write(bwriter, PostDestroyParticleOffset);
            bwriter.Write(Energy);
            DamageSound.Write(bwriter);
            DestroySound.Write(bwriter);
            PostDestroySound.Write(bwriter);
            SerialUtilities.Write(bwriter, AttackSphereOffset);
            bwriter.Write(AttackDuration);
            bwriter.Write(attackPower);
            bwriter.Write(AttackBeginTime);
            bwriter.Write(ItemSwitchTime);
            if (Vibrate == null)
            {
                bwriter.Write(false);
            }
            else
            {
                bwriter.Write(true);
                Vibrate.Write(bwriter);
            }
            if (CameraShake == null)
            {
                bwriter.Write(false);
            }
            else
            {
                bwriter.Write(true);
                CameraShake.Write(bwriter);
            }
            SerialUtilities.Write(bwriter, PowerUpOffset);
            SerialUtilities.Write(bwriter, PowerUpVelocity);
            bwriter.Write(RespawnTime);
        }
        /// <summary>
        /// The new body is added as a node and its index is appended to RigidObjIndices. It is not
        /// freeze-locked or given collision types until SetUp next runs.
        /// </summary>
        public void Creation_AddRigidObj(EntityNameStruct ItemName)
        {
            int Index = AddObject(GameItemTypes.Rigid, ItemName);
            GameRigidBody Item = (GameRigidBody)CollectionNodes[Index];
            List<int> L = new List<int>(RigidObjIndices);
            L.Add(Index);
            ((RigidBody)Item.PhysicsBody).SetMass(0);//Rigid things need mass of 0
            RigidObjIndices = L.ToArray();
        }
        /// <summary>
        /// index is a position in RigidObjIndices, not in CollectionNodes. The RemoveObject
        /// override then deletes that entry and shifts the entries above it.
        /// </summary>
        public void Creation_RemoveRigidObj(int index)
        {
            RemoveObject(RigidObjIndices[index]);
        }
        public void Creation_SetInitialRigidObj(EntityNameStruct ItemName)
        {
            Creation_Set(ItemName, NodeIndex_InitialRigidObj, GameItemTypes.Rigid);
        }
        public void Creation_SetFinalRigidObj(EntityNameStruct ItemName)
        {
            Creation_Set(ItemName, NodeIndex_FinalRigidObj, GameItemTypes.Rigid);
        }
        public void Creation_SetDamagePM(EntityNameStruct ItemName)
        {
            Creation_Set(ItemName, NodeIndex_DamagePM, GameItemTypes.ParticleMachine);
        }

        public void Creation_SetDestroyPM(EntityNameStruct ItemName)
        {
            Creation_Set(ItemName, NodeIndex_DestroyPM, GameItemTypes.ParticleMachine);
        }
        public void Creation_SetPostDestroyPM(EntityNameStruct ItemName)
        {
            Creation_Set(ItemName, NodeIndex_PostDestroyPM, GameItemTypes.ParticleMachine);
        }
        /// <summary>
        /// An existing splatter is updated in place instead of adding a second node.
        /// </summary>
        public void Creation_SetSplatter(MadMan3D.Definitions.MadSplatter.Splatter Splatter)
        {
            if (GameSplatter != null)
            {
                GameSplatter.SetSplatter(Splatter);
                return;
            }
            var S = new GameSplatterEntity(Splatter, GameInstance);
            Creation_Set(S, NodeIndex_Splatter);
        }
        public void Creation_SetPowerUp(EntityNameStruct ItemName)
        {
            Creation_Set(ItemName, NodeIndex_PowerUp, CollectionTypes.PowerUp);
        }
        /// <summary>
        /// The sounds are created empty so that Init, Write and Dispose can call them without null
        /// checks.
        /// </summary>
        public DestructablePhysicsObject(GameInstance GameInstance) : base(GameInstance)
        {
            DamageSound = new SoundWrapper(GameInstance, new EntityNameStruct());
            DestroySound = new SoundWrapper(GameInstance, new EntityNameStruct());
            PostDestroySound = new SoundWrapper(GameInstance, new EntityNameStruct());
            Init();
        }

        /// <summary>
        /// The timer callbacks are stored once so the same delegate instances are handed to
        /// EventTimer on each destruction. SetUp then puts the object into its intact layout.
        /// </summary>
        private void Init()
        {
            OnSwitchDel = OnSwitch;
            OnAttackBeginDel = OnAttackBegin;
            OnAttackFinishedDel = OnAttackFinished;
            SetUp();
            PostDestroySound.DebugLoopTest();
        }
        /// <summary>
        /// Intact layout: only the initial body is visible, all effects are off, the splatter is
        /// cleared, and the power-up is detached and hidden. The extra bodies are locked to this
        /// object, which acts as their LockInterface, count as Terrain and Rigid, and collide only
        /// with Damages and Player bodies.
        /// </summary>
        private void SetUp()
        {
            if (InitialRigidObj != null) { InitialRigidObj.Enabled = true; }
            if (FinalRigidObj != null) { FinalRigidObj.Enabled = false; }
            if (DamageParticles != null) { DamageParticles.Enabled = false;}
            if (DestroyParticles != null) { DestroyParticles.Enabled = false; }
            if (PostDestroyParticles != null) { PostDestroyParticles.Enabled = false; }
            if(AttackSphere!=null){AttackSphere.Enabled=false;}
            if (GameSplatter != null)
            {
                GameSplatter.Enabled = false;
                GameSplatter.Reset();
            }
            if (PowerUpDrop != null)
            {
                PowerUpDrop.ParentObject = null;
                PowerUpDrop.Reset();
                PowerUpDrop.Enabled = false;
            }
            for (int i = 0; i < RigidObjIndices.Length; i++)
            {
                ((RigidBody)RigidObj(i).PhysicsBody).FreezeLock(this);
                RigidObj(i).PhysicsBody.SetBodyType(MadMan3DPhysics.BodyTypes.Terrain, MadMan3DPhysics.BodyTypes.Rigid);
                RigidObj(i).PhysicsBody.CollidableBodyTypes.Clear();
                RigidObj(i).PhysicsBody.CollidableBodyTypes.Add(MadMan3DPhysics.BodyTypes.Damages);
                RigidObj(i).PhysicsBody.CollidableBodyTypes.Add(MadMan3DPhysics.BodyTypes.Player);
            }
        }
        public int Energy
        {
            get
            {
                return currentEnergy;
            }
            set
            {
                currentEnergy = value;
                if (currentEnergy > InitialEnergy) { InitialEnergy = currentEnergy; }
            }
        }
        public override CollectionTypes CollectionType
        {
            get { return CollectionTypes.DestructablePhysicsObject; }
        }
        public int AttackPower
        {
            get { return attackPower; }
        }

        public AttackTeams AttackTeam
        {
            get { return AttackTeams.None; }
        }

        public override void HitPhysicsBoundary()
        {
        }

        /// <summary>
        /// ClosingSpeed is negative while the bodies approach. For example, a closing speed of -4
        /// and a mass of 10 give 40, which destroys the object when MinimumImpact is 30. OtherBody
        /// must be a RigidBody.
        /// </summary>
        public void LockCheck(Body OtherBody, float ClosingSpeed)
        {
            if (MinimumImpact > 0 && (-ClosingSpeed * (((RigidBody)OtherBody).Mass)) > MinimumImpact)
            {
                Destroy();
            }
        }
        /// <summary>
        /// Matches the eight slot constants 0 to 7.
        /// </summary>
        protected override int NodeCount
        {
            get
            {
                return 8;
            }
        }
        private int InitialRigidObjIndex
        {
            get { return NodeIndices[NodeIndex_InitialRigidObj]; }
        }
        private int FinalRigidObjIndex
        {
            get { return NodeIndices[NodeIndex_FinalRigidObj]; }
        }
        private int DestroyPMIndex
        {
            get { return NodeIndices[NodeIndex_DestroyPM]; }
        }

        private int PostDestroyPMIndex
        {
            get { return NodeIndices[NodeIndex_PostDestroyPM]; }
        }
        private int DamagePMIndex
        {
            get { return NodeIndices[NodeIndex_DamagePM]; }
        }
        private int SplatterIndex
        {
            get { return NodeIndices[NodeIndex_Splatter]; }
        }
        private int PowerUpIndex
        {
            get { return NodeIndices[NodeIndex_PowerUp]; }
        }
        private int AttackSphereIndex
        {
            get { return NodeIndices[NodeIndex_AttackSphere]; }
        }
        /// <summary>
        /// Index is a position in RigidObjIndices, not a node index.
        /// </summary>
        public GameRigidBody RigidObj(int Index)
        {
            return (GameRigidBody)CollectionNodes[RigidObjIndices[Index]];
        }
        public GameRigidBody InitialRigidObj
        {
            get
            {
                if (InitialRigidObjIndex < 0) { return null; }
                return (GameRigidBody)CollectionNodes[InitialRigidObjIndex];
            }
        }
        public GameRigidBody FinalRigidObj
        {
            get
            {
                if (FinalRigidObjIndex < 0) { return null; }
                return (GameRigidBody)CollectionNodes[FinalRigidObjIndex];
            }
        }
        public GameParticleMachine DestroyParticles
        {
            get
            {
                if (DestroyPMIndex < 0) { return null; }
                return (GameParticleMachine)CollectionNodes[DestroyPMIndex];
            }
        }
        public GameParticleMachine DamageParticles
        {
            get
            {
                if (DamagePMIndex < 0) { return null; }
                return (GameParticleMachine)CollectionNodes[DamagePMIndex];
            }
        }
        public GameParticleMachine PostDestroyParticles
        {
            get
            {
                if (PostDestroyPMIndex < 0) { return null; }
                return (GameParticleMachine)CollectionNodes[PostDestroyPMIndex];
            }
        }
        public GameSplatterEntity GameSplatter
        {
            get
            {
                if (SplatterIndex < 0) { return null; }
                return (GameSplatterEntity)CollectionNodes[SplatterIndex];
            }
        }
         public PowerUp.GamePowerUp PowerUpDrop
        {
            get
            {
                if (PowerUpIndex < 0) { return null; }
                return (GamePowerUp)CollectionNodes[PowerUpIndex];
            }
        }
         public GameEmptyPhysicsVolume AttackSphere
         {
             get
             {
                 if (AttackSphereIndex < 0) { return null; }
                 return (GameEmptyPhysicsVolume)CollectionNodes[AttackSphereIndex];
             }
         }
        /// <summary>
        /// Keeps RigidObjIndices pointing at the same bodies. Entries above the removed index drop
        /// by one, and an entry equal to it is deleted. For example, {8,10,12} with node 10 removed
        /// becomes {8,11}.
        /// </summary>
        public override GameObject RemoveObject(int Index)
        {
            GameObject GO=base.RemoveObject(Index);
            int ThisIndex = -1;
            for (int i = 0; i < RigidObjIndices.Length; i++)
            {
                if (RigidObjIndices[i] > Index)
                {
                    RigidObjIndices[i]--;
                }
                else if (RigidObjIndices[i] == Index)
                {
                    ThisIndex = i;
                }
            }
            if (ThisIndex >= 0)
            {
                var L = new List<int>(RigidObjIndices);
                L.RemoveAt(ThisIndex);
                RigidObjIndices = L.ToArray();
            }
            return GO;
        }
        /// <summary>
        /// The respawn countdown starts only after destruction has reached Destroy_B and the
        /// destroy particles have finished or do not exist. With RespawnTime 5, Repair runs about
        /// five seconds after that point.
        /// </summary>
        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);
            if (Mode == Modes.Destroy_B && RespawnTime > 0 && (DestroyParticles == null || DestroyParticles.IsDead))
            {
                RespawnTimer -= SecondsElapsed;
                if (RespawnTimer < 0)
                {
                    Repair();
                }
            }
        }
        /// <summary>
        /// Also true while the object is Deactivated.
        /// </summary>
        public bool IsDestructed
        {
            get
            {
                return Mode != Modes.Initial;
            }
        }
        /// <summary>
        /// Setting this only changes Mode. It does not run SetUp or restore Energy.
        /// </summary>
        public bool Active
        {
            get
            {
                return Mode != Modes.Deactivated;
            }
            set
            {
                if (value)
                {
                    Mode = Modes.Initial;
                }
                else { Mode = Modes.Deactivated; }
            }
        }
        /// <summary>
        /// Hits count only while intact and not disposed, and only from objects outside this
        /// object's own hierarchy whose body is of type Damages. Damage also needs InitialEnergy
        /// above zero and an attacker that is not on the BadGuys team. For example, Energy 3 hit by
        /// power 2 drops to 1, and damage particles and sound play at the first contact. A second
        /// such hit drops it to -1 and calls Destroy instead.
        /// </summary>
        public override void OnCollisionBegin(Body HitBody, GameObject GameObject, ExtendableArray<ContactInfo> Info)
        {
            if (Mode != Modes.Initial) { return; }
            if (Disposed) { return; }
            if (GameObject.TopLevelParent == TopLevelParent) { return; }
            if (GameObject.AsPhysicsEntity.PhysicsBody.IsBodyType(BodyTypes.Damages))
            {
                AttackInterface Ai = AttackUtilities.FindAttackParent(GameObject);
                if (InitialEnergy > 0 && Ai.AttackTeam != AttackTeams.BadGuys)
                {
                    Energy-=Ai.AttackPower;
                    if (Energy <= 0) { Destroy(); return; }
                    if (DamageParticles != null)
                    {
                        DamageParticles.Reset();
                        DamageParticles.Enabled = true;
                        tempM.SetAs_Translation(Info[0].Pos);
                        DamageParticles.SetNonScaledTransform(tempM);
                    }
                    DamageSound.Reset();
                    DamageSound.Play(false);
                }
            }
        }
        public override void Reset()
        {
            base.Reset();
            Repair();
        }
        /// <summary>
        /// Energy and the timer are reset every time, but the layout is rebuilt and the destruction
        /// sounds stopped only when the object was not already Initial. This includes Deactivated
        /// objects, which become Initial here.
        /// </summary>
        public virtual void Repair()
        {
            Energy = InitialEnergy;
            RespawnTimer = -1;
            if(Mode== Modes.Initial){return;}
            Mode = Modes.Initial;
            SetUp();
            DestroySound.Stop();
            PostDestroySound.Stop();
        }
        /// <summary>
        /// Unlocked extra bodies stay Terrain but collide with nothing. The body swap is scheduled
        /// after ItemSwitchTime, and the attack sphere is scheduled only if one exists at this
        /// moment.
        /// </summary>
        public void Destroy()
        {
            Mode=Modes.Destroy_A;
            for (int i = 0; i < RigidObjIndices.Length; i++)
            {
                ((RigidBody)RigidObj(i).PhysicsBody).FreezeUnLock();
                RigidObj(i).PhysicsBody.SetBodyType(MadMan3DPhysics.BodyTypes.Terrain);
                RigidObj(i).PhysicsBody.CollidableBodyTypes.Clear();
            }
            GameInstance.EventTimer.AddEvent(OnSwitchDel, ItemSwitchTime);
            if (Vibrate != null)
            {
                GameInstance.Scene.Vibrate(Vibrate);
            }
            if (CameraShake != null)
            {
                GameInstance.Scene.CameraShake(CameraShake);
            }
            if (DestroyParticles != null)
            {
                DestroyParticles.Reset();
                DestroyParticles.Enabled = true;
            }
            DestroySound.Reset();
            DestroySound.Play(false,true);
            if (AttackSphere != null)
            {
                GameInstance.EventTimer.AddEvent(OnAttackBeginDel, AttackBeginTime);
            }
            if(GameSplatter!=null)
            {
                // The splatter is placed at the object's position at the moment of destruction.
                GameSplatter.SetPosition(Position);
                GameSplatter.Enabled=true;
            }
        }
        private EventTimer.EventTimerElapsedDelegateF OnSwitchDel;
        /// <summary>
        /// Second stage of destruction: the final body replaces the initial one, post-destroy
        /// effects start and the respawn countdown begins.
        /// </summary>
        private void OnSwitch()
        {
            Mode = Modes.Destroy_B;
            if (InitialRigidObj != null) { InitialRigidObj.Enabled = false; }
            if (FinalRigidObj != null) { FinalRigidObj.Enabled = true; }
            if (PostDestroyParticles != null)
            {
                PostDestroyParticles.Reset();
                PostDestroyParticles.Enabled = true;
            }
            PostDestroySound.Reset();
            PostDestroySound.Play(true);
            RespawnTimer = RespawnTime;
            // The drop is placed by combining PowerUpOffset with the object's non-scaled
            // transform, then launched with PowerUpVelocity and unfrozen so physics moves it.
            if (PowerUpDrop != null)
            {
                tempM.SetAs_Multiply(PowerUpOffset, NonScaledTransform);
                tempM.GetTranslation(tempV);
                PowerUpDrop.Item.SetPosition(tempV);
                PowerUpDrop.Enabled = true;
                ((RigidBody)PowerUpDrop.Item.PhysicsBody).SetVelocity(PowerUpVelocity);
                ((RigidBody)PowerUpDrop.Item.PhysicsBody).Frozen = false;
            }
        }
        private EventTimer.EventTimerElapsedDelegateF OnAttackBeginDel;
        private EventTimer.EventTimerElapsedDelegateF OnAttackFinishedDel;
        /// <summary>
        /// Keeps the sphere on for AttackDuration seconds, after which OnAttackFinished turns it
        /// off. It is reached only when AttackSphere was present in Destroy.
        /// </summary>
        private void OnAttackBegin()
        {
            AttackSphere.Enabled = true;
            GameInstance.EventTimer.AddEvent(OnAttackFinishedDel, AttackDuration);
        }
        private void OnAttackFinished()
        {
            AttackSphere.Enabled = false;
        }

        /// <summary>
        /// The sounds are owned by this object, so they are disposed along with it.
        /// </summary>
        public override void Dispose()
        {
 	         base.Dispose();
             PostDestroySound.Dispose();
             DestroySound.Dispose();
             DamageSound.Dispose();
        }
    }
}
