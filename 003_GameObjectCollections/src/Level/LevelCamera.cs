/*
 * Switches the level camera between sectors as player 1 moves through trigger volumes. Sector 0
 * has no volume, and sector i (i > 0) belongs to collection node i-1. Entering a volume records
 * the side the player came from. Leaving it picks either that volume's sector or the one in effect
 * before, by comparing the exit side with the entry side. InitializeCamera must run before Animate
 * does anything.
 */
using System;
using System.Linq;
using GameObjects;
using GameObjectCollections.CharacterController;
using MadMan3DPhysics;
using Base3DWrappers;
using GameObjects.Entity;
using MadMan3D.Definitions.MadCamera;
using MadMan3D.Definitions.MadDepthBlur;
using Utilities;
using MadMan3D.Definitions.MadFog;
using Entity = GameObjects.Entity;

namespace GameObjectCollections.Level
{
    public class LevelCamera : BaseCollection
    {
        public CameraSector[] CameraSectors;
        private int CurrentSector = 0;
        private UserCharacter Running_Player1 = null;
        private float CameraDistance;
        private Guid CameraID;

        public LevelCamera(GameInstance GameInstance)
            : base(GameInstance) 
        {
            // A new level starts with one sector, whose blur, fog and fog colour objects are
            // created here so none of them is null.
            CameraSectors = new CameraSector[] { new CameraSector() };
            CameraSectors[0].DepthBlur = new DepthBlur();
            CameraSectors[0].FogInfo = new FogInfo();
            CameraSectors[0].FogInfo.Color = new ColorClass();
        }
        public override CollectionTypes CollectionType
        {
            get { return CollectionTypes.LevelCamera; }
        }
        public LevelCamera(GameInstance GameInstance, System.IO.BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            CameraSectors = new CameraSector[breader.ReadInt32()];
            for (int i = 0; i < CameraSectors.Length; i++)
            {
                CameraSectors[i] = new CameraSector(breader);
                // Sector i uses node i-1; its body neither pushes nor is pushed, and it only
                // registers player 1's force body.
                if (i > 0)
                {
                    ((Entity.PhysicsEntity.GamePhysicsEntity)CollectionNodes[i - 1].AsEmptyPhysicsVolume).PhysicsBody.AffectedByOtherBodies = false;
                    ((Entity.PhysicsEntity.GamePhysicsEntity)CollectionNodes[i - 1].AsEmptyPhysicsVolume).PhysicsBody.AffectOtherBodies = false;

                    ((Entity.PhysicsEntity.GamePhysicsEntity)CollectionNodes[i - 1].AsEmptyPhysicsVolume).PhysicsBody.CollidableBodyTypes.Clear();
                    ((Entity.PhysicsEntity.GamePhysicsEntity)CollectionNodes[i - 1].AsEmptyPhysicsVolume).PhysicsBody.CollidableBodyTypes.Add(BodyTypes.Player1ForceBody);
                }
            }
        }
        public override void Write(System.IO.BinaryWriter bwriter)
        {
            base.Write(bwriter);
            // The sector count and the sectors follow the base data, in the order the loading
            // constructor reads them.
            bwriter.Write(CameraSectors.Length);
            for (int i = 0; i < CameraSectors.Length; i++)
            {
                CameraSectors[i].Write(bwriter);
            }
        }
        /// <summary>
        /// Moves forward one sector but stops at the last: with 3 sectors and CurrentSector 2 it
        /// stays 2, yet EnableSector is still called.
        /// </summary>
        public void IncrementSector()
        {
            CurrentSector = Math.Min(CurrentSector + 1, CameraSectors.Length - 1);
            CameraSectors[CurrentSector].EnableSector(GameInstance);
        }
        public void InitializeCamera(GameInstance GameInstance, UserCharacter Running_Player1, float CameraDistance, Guid CameraID)
        {
            this.Running_Player1 = Running_Player1;
            this.CameraDistance = CameraDistance;
            this.CameraID = CameraID;

            CurrentSector = 0;
            CameraSectors[CurrentSector].InstantUp8Camera(GameInstance, Running_Player1, CameraID);
        }


        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);
            // Running_Player1 stays null until InitializeCamera sets it, so the camera is not
            // animated before then.
            if (Running_Player1 == null) { return; }
            CameraSectors[CurrentSector].AnimateCamera(GameInstance,Running_Player1, CameraDistance, SecondsElapsed, CameraID);
        }
        public override void OnCollisionBegin(Body HitBody, Entity.GameObject GameObject, ExtendableArray<ContactInfo> Info)
        {
            base.OnCollisionBegin(HitBody, GameObject, Info);
            // Only contacts made by player 1, or by an object whose top-level parent is player 1,
            // count.
            if (GameObject.TopLevelParent != Running_Player1) { return; }

            // Maps the touched node i to sector i + 1, matching the pairing made by the loading
            // constructor.
            int HitIndex = -1; for (int i = 0; i < CollectionNodes.Length; i++) { if (HitBody == ((GameObjects.Entity.PhysicsEntity.GamePhysicsEntity)CollectionNodes[i].AsEmptyPhysicsVolume).PhysicsBody) { HitIndex = i + 1; break; } }

            // Only the first entry is recorded: the flat vector from the player to the volume's
            // centre and the sector that was active then.
            if (CameraSectors[HitIndex].InitialHitVector == null)
            {
                CameraSectors[HitIndex].InitialHitVector = Vector3Class.Create();
                CameraSectors[HitIndex].InitialHitVector.SetAs_Subtract(CollectionNodes[HitIndex - 1].Position, Running_Player1.Position); CameraSectors[HitIndex].InitialHitVector.Y = 0.0f;
                CameraSectors[HitIndex].PreviousSector = CurrentSector;
            }
        }
        public override void OnCollisionEnd(Body HitBody, Entity.GameObject GameObject)
        {
            base.OnCollisionEnd(HitBody, GameObject);
            if (GameObject.TopLevelParent != Running_Player1) { return; }
            int HitIndex = -1; for (int i = 0; i < CollectionNodes.Length; i++) { if (HitBody == ((GameObjects.Entity.PhysicsEntity.GamePhysicsEntity)CollectionNodes[i].AsEmptyPhysicsVolume).PhysicsBody) { HitIndex = i + 1; break; } }

            // Compares the exit side with the entry side using horizontal vectors. Entering from
            // -X gives an initial vector along +X. Leaving on the far side gives one along -X, a
            // negative dot product, so the volume's own sector is chosen; leaving back on the -X
            // side gives a positive one and returns to PreviousSector.
            tempV.SetAs_Subtract(CollectionNodes[HitIndex - 1].Position, Running_Player1.Position); tempV.Y = 0.0f;
            Vector3Class.Dot(tempV, CameraSectors[HitIndex].InitialHitVector, out temp);
            if (temp > 0.0f) { HitIndex = CameraSectors[HitIndex].PreviousSector; }
            // EnableSector is called only when the chosen sector differs from the current one.
            if (CurrentSector != HitIndex)
            {
                CurrentSector = HitIndex; CameraSectors[CurrentSector].EnableSector(GameInstance);
            }
        }
        /// <summary>
        /// The collection reports itself visible in the general check but not to any given camera,
        /// and ignores transform and position changes.
        /// </summary>
        public override bool IsVisibleByCamera() { return true; }
        public override bool IsVisibleByCamera(CameraInfo Camera) { return false; }
        public override void SetNonScaledTransform(Base3DWrappers.MatrixClass Value) { }
        public override void SetPosition(Vector3Class Value) { }
        public override void SetNonScaledTransform(MatrixClass Value, bool MoveCollection) { }
        public override void VisibleCheck() { VisibleCheckResult = true; }
        /// <summary>
        /// Always top level; assigning the property throws.
        /// </summary>
        public override bool TopLevel { get { return true; } set { throw new Exception("Setting Top Level Exception kduh98"); } }
    }
}
