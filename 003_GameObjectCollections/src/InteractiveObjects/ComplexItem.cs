/*
 * Reads, writes and manages level items that add behaviour to game objects held in a
 * ComplexCollection. Create reads a type byte and passes the rest of the stream to the matching
 * subclass constructor. Each Write emits that byte before the subclass's own fields, so the read
 * and write orders must match. Each item knows its object only by an index into the collection's
 * CollectionNodes, and ItemRemoved keeps that index in step when nodes are deleted.
 */
using System;
using GameObjects;
using GameObjects.Entity;
using MadMan3DPhysics;
using Base3DWrappers;

namespace GameObjectCollections.InteractiveObjects
{
    public abstract class ComplexItem
    {
        public enum ComplexTypes : int { None, Moving, Connected, Jointed }
        private GameInstance GameInstance;
        private ComplexCollection ComplexCollection;
        public abstract ComplexTypes ComplexType { get; }

        /// <summary>
        /// The leading byte selects the subclass; any value outside the four enum members, such as
        /// 4, throws rather than returning null.
        /// </summary>
        public static ComplexItem Create(GameInstance GameInstance, ComplexCollection ComplexCollection, int Index, System.IO.BinaryReader breader)
        {
            ComplexTypes SoundInfoType = (ComplexTypes)breader.ReadByte();
            switch (SoundInfoType)
            {
                case ComplexTypes.None: return new Empty(GameInstance, ComplexCollection, Index, breader);
                case ComplexTypes.Moving: return new Moving(GameInstance, ComplexCollection, Index, breader);
                case ComplexTypes.Connected: return new Connected(GameInstance, ComplexCollection, Index, breader);
                case ComplexTypes.Jointed: return new Jointed(GameInstance, ComplexCollection, Index, breader);
                default: throw new Exception("Unknown Complexs Type : " + SoundInfoType);
            }
        }
        /// <summary>
        /// Position of this item's own game object in ComplexCollection.CollectionNodes; GameObject
        /// and PhysicsBody read through it on every access, so a stale value points at the wrong
        /// node.
        /// </summary>
        private int Index = -1;
        protected ComplexItem(GameInstance GameInstance, ComplexCollection ComplexCollection, int Index, System.IO.BinaryReader breader)
        { Init(GameInstance, ComplexCollection, Index); }
        public virtual void Write(System.IO.BinaryWriter bwriter)
        {
            bwriter.Write((byte)ComplexType);
        }
        public ComplexItem(GameInstance GameInstance, ComplexCollection ComplexCollection, int Index)
        { Init(GameInstance, ComplexCollection, Index); }
        /// <summary>
        /// Shared by both constructors; StoreTransformForReset runs last, after the collection and
        /// index are set, so an override can read the node's starting transform.
        /// </summary>
        private void Init(GameInstance GameInstance, ComplexCollection ComplexCollection, int Index)
        {
            this.GameInstance = GameInstance;
            this.ComplexCollection = ComplexCollection;
            this.Index = Index;
            StoreTransformForReset();
        }
        public GameObject GameObject
        { get { return ComplexCollection.CollectionNodes[Index]; } }
        public GameObject GetObject(int ObjIndex)
        { return ComplexCollection.CollectionNodes[ObjIndex]; }
        public Body PhysicsBody
        {
            get { return ComplexCollection.CollectionNodes[Index].AsPhysicsEntity.PhysicsBody; }
        }
        public virtual void StoreTransformForReset()
        { }
        public virtual void Deactivate()
        { }
        public virtual void Reset()
        {
        }
        public virtual void Animate(float SecondsElapsed)
        { }
        /// <summary>
        /// Called after the node at RemIndex is removed: an index above it shifts down by one, e.g.
        /// Index 5 with RemIndex 2 becomes 4, while an index equal to RemIndex is left unchanged.
        /// </summary>
        public virtual void ItemRemoved(int RemIndex)
        { if (Index > RemIndex) { Index--; } }
        public virtual void OnVisibleCheckResultChanged(bool VisibleCheckResult)
        { }
        public virtual void AxisAlignedBoundingBox(Vector3Class Min, Vector3Class Max)
        {
            GameObject.AxisAlignedBoundingBox(Min, Max);
        }
        public virtual void SetTrigger(int TriggerIndex, bool IsActive)
        { }
    }
    public class Connected : ComplexItem
    {
        /// <summary>
        /// Index of the node this object attaches to, or -1 for none; ConnectionOffset is passed
        /// with it to Connect.
        /// </summary>
        public int ConnectionIndex = -1;
        public MatrixClass ConnectionOffset = MatrixClass.CreateFromIdentity();
        public Connected(GameInstance GameInstance, ComplexCollection ComplexCollection, int Index)
            : base(GameInstance, ComplexCollection, Index)
        { }

        public Connected(GameInstance GameInstance, ComplexCollection ComplexCollection, int Index, System.IO.BinaryReader breader)
            : base(GameInstance, ComplexCollection, Index, breader)
        {
            // These fields follow the type byte in the order Write emits them, and Reset then
            // applies the connection straight after loading.
            ConnectionIndex = breader.ReadInt32();
            Utilities.SerialUtilities.ReadMatrix(breader, ConnectionOffset);

            Reset();
        }
        public override void Write(System.IO.BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write(ConnectionIndex);
            Utilities.SerialUtilities.Write(bwriter, ConnectionOffset);
        }
        /// <summary>
        /// Only connected items are detached and reset here.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();
            if (ConnectionIndex >= 0)
            {
                GameObject.Disconnect();
                GameObject.Reset();
            }
        }
        /// <summary>
        /// Reattaches to the target node's GlobalConnectionSphere, or detaches when there is no
        /// target, so calling it again restores the loaded connection.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            if (ConnectionIndex >= 0)
            { GameObject.Connect(GetObject(ConnectionIndex).GlobalConnectionSphere, ConnectionOffset); }
            else
            { GameObject.Disconnect(); }
        }
        public override ComplexTypes ComplexType { get { return ComplexTypes.Connected; } }
        /// <summary>
        /// Removing the target itself sets the connection to -1 before the shift check, which -1
        /// then fails; removing an earlier node shifts it, e.g. 7 with RemIndex 3 becomes 6.
        /// </summary>
        public override void ItemRemoved(int RemIndex)
        {
            base.ItemRemoved(RemIndex);
            if (ConnectionIndex == RemIndex) { ConnectionIndex = -1; }
            if (ConnectionIndex > RemIndex) { ConnectionIndex--; }
        }
    }
}
