/*
 * A pickup whose node 0 is the collectable body, with an optional particle machine shown while it
 * is available and another shown when it is collected. PowerUpType records which effect it grants.
 * Init sets the body to touch only Player and Terrain bodies without pushing them, and attaches
 * both particle machines to the body's connection sphere at their offsets. Use hides the body and
 * its idle particles, plays the use sound and starts the use particles. Any change to Enabled
 * switches the use particles off.
 */
using System.IO;
using Base3DWrappers;
using Utilities;

using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;

using MadMan3DPhysics;
using GameObjectCollections.Attacks;
using MadMan3D.Definitions;

namespace GameObjectCollections.PowerUp
{
    public class GamePowerUp : BaseCollection
    {
        /// <summary>
        /// Written as a single byte, so the values must stay within 0 to 255.
        /// </summary>
        public enum PowerUpTypes : int
        {
            None,
            OneUp,
            Shield,
            Rage,
            PoisonMushroom

        }
        public PowerUpTypes PowerUpType;

        /// <summary>
        /// The item becomes node 0, which Item and Init depend on.
        /// </summary>
        public GamePowerUp(GameInstance GameInstance, GameBody Item, PowerUpTypes PowerUpType) : base(GameInstance)
        {
            this.PowerUpType = PowerUpType;
            ItemName.Name = "PowerUp";
            AddObject(Item);
            Init();
        }
        /// <summary>
        /// Index into CollectionNodes. -1 means there is no particle machine, and the offsets are
        /// then neither read nor written.
        /// </summary>
        public int PMIndex = -1;
        public GameParticleMachine PM
        {
            get
            {
                if (PMIndex < 0) { return null; }
                return (GameParticleMachine)CollectionNodes[PMIndex];
            }
        }
        public int UsePMIndex = -1;
        public GameParticleMachine UsePM
        {
            get
            {
                if (UsePMIndex < 0) { return null; }
                return (GameParticleMachine)CollectionNodes[UsePMIndex];
            }
        }
        /// <summary>
        /// Reset makes the pickup available again and, through Enabled, turns the use particles
        /// off.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            Enabled = true;
        }

        /// <summary>
        /// Setting either value turns UsePM off, so disabling the power-up right after Use also
        /// ends the use effect.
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
                if (UsePM != null) { UsePM.Enabled = false; }
            }
        }
        public GameBody Item { get { return (GameBody)CollectionNodes[0]; } }

        public override CollectionTypes CollectionType
        {
            get { return CollectionTypes.PowerUp; }
        }
        public SoundWrapper UseSound;
        
        public void Use()
        {
            Item.Enabled = false;
            if (PM != null) { PM.Enabled = false; }
            if (UseSound != null)
            {
                UseSound.Reset();
                UseSound.Play(false);
            }
            if (UsePM != null)
            {
                UsePM.Reset();
                UsePM.Enabled = true;
            }
        }
        public MatrixClass PMOffset;
        public MatrixClass UsePMOffset;
        /// <summary>
        /// The particle machines are connected only if their index was set. UsePM starts hidden
        /// until Use runs.
        /// </summary>
        public void Init()
        {
            Item.PhysicsBody.AffectOtherBodies = false;
            Item.PhysicsBody.DontCollideWithSameTopLevelParent = false;
            Item.PhysicsBody.CollidableBodyTypes.Clear();
            Item.PhysicsBody.CollidableBodyTypes.Add(BodyTypes.Player);
            Item.PhysicsBody.CollidableBodyTypes.Add(BodyTypes.Terrain);
            if (PM != null)
            {
                PM.Connect(Item.GlobalConnectionSphere, PMOffset);

            }
            if (UsePM != null)
            {
                UsePM.Connect(Item.GlobalConnectionSphere, UsePMOffset);
                UsePM.Enabled = false;
            }
        }
        public override void OnCollisionBegin(Body HitBody, GameObject GameObject, ExtendableArray<ContactInfo> Info)
        {
            base.OnCollisionBegin(HitBody, GameObject, Info);
        }
        /// <summary>
        /// Each offset is read only when its index is not negative, and UseSound only when its flag
        /// is true, matching Write.
        /// </summary>
        public GamePowerUp(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName) : base(GameInstance,breader,ItemName)
        {
            PowerUpType = (PowerUpTypes)breader.ReadByte();
            PMIndex = breader.ReadInt32();
            if (PMIndex >= 0)
            {
                PMOffset = SerialUtilities.ReadMatrix(breader);
            }
            UsePMIndex = breader.ReadInt32();
            if (UsePMIndex >= 0)
            {
                UsePMOffset = SerialUtilities.ReadMatrix(breader);
            }
            if (breader.ReadBoolean())
            {
                UseSound = new SoundWrapper(breader, GameInstance);
            }
            Init();
        }
        /// <summary>
        /// The field order and conditions must match the reading constructor.
        /// </summary>
        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write((byte)PowerUpType);
            bwriter.Write(PMIndex);
            if (PMIndex >= 0)
            {
                SerialUtilities.Write(bwriter, PMOffset);
            }
            bwriter.Write(UsePMIndex);
            if (UsePMIndex >= 0)
            {
                SerialUtilities.Write(bwriter, UsePMOffset);
            }
            if (UseSound == null)
            {
                bwriter.Write(false);
            }
            else
            {
                bwriter.Write(true);
                UseSound.Write(bwriter);
            }
        }
    }
}
