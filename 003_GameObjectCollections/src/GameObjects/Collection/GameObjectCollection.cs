/*
 * Groups child game objects under one parent object and forwards per-frame and lifecycle calls to
 * them. Children live in CollectionNodes, and NodeIndices maps each of the NodeCount named slots a
 * subclass declares to a position in that array, or to -1 when the slot is empty. Serialization
 * writes the base object, then each child through its default container, then the slot map, and
 * the reader constructor reads them back in that order. Most forwarding methods skip disposed
 * children. Moving the collection applies the change since its last transform to each child, and
 * slot edits go through Creation_Set so the map stays in step with the array.
 */
namespace GameObjects.Collection
{
    using System;
    using System.Collections.Generic;
    using Utilities;
    using GameObjects.EntityStorage;
    using MadMan3D.Definitions;
    using GameObjects.Entity;
    using Base3DWrappers;
    using System.IO;

    public abstract class GameObjectCollection : GameObject
    {
        /// <summary>
        /// The array is replaced, not resized, whenever a child is added or removed, so a reference
        /// to the old array does not see later changes.
        /// </summary>
        public GameObject[] CollectionNodes = new GameObject[0];
        /// <summary>
        /// One entry per slot counted by NodeCount, each an index into CollectionNodes or -1;
        /// UpdateIndicesOnRemove keeps these entries pointing at the same objects after removals.
        /// </summary>
        protected int[] NodeIndices = new int[0];

        #region Constructors
        /// <summary>
        /// The base object's data is read first, then this collection's children and slot map;
        /// children are not added to the scene here because LoadIntoScene is false.
        /// </summary>
        public GameObjectCollection(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            this.Read(breader, false);
        }

        /// <summary>
        /// Runs during base construction, so NodeCount is the subclass override evaluated before
        /// the subclass constructor body runs; that override must not depend on fields the body
        /// sets.
        /// </summary>
        private void Read(BinaryReader breader, bool LoadIntoScene)
        {
            this.CollectionNodes = new GameObject[breader.ReadInt32()];
            for (int i = 0; i < this.CollectionNodes.Length; i++)
            {
                // The container is handed back with Recycle as soon as the child exists; only the
                // created object is kept.
                GameObjectContainer Container = GameObjectContainer.LoadContainer(this.GameInstance, breader);
                this.CollectionNodes[i] = Container.Create(this.GameInstance);
                GameObjectContainer.Recycle(Container);
                // Each child records this collection as its parent, as AddObject also does for
                // children added later.
                this.CollectionNodes[i].ParentObject = this;
                if (LoadIntoScene)
                    this.GameInstance.Scene.AddNode_Instant(this.CollectionNodes[i]);
            }

            this.NodeIndices = SerialUtilities.ReadIntArray(breader);

            // Stored data can hold fewer slot entries than the subclass declares, and missing ones
            // are padded with -1; a stored [0, 1] with NodeCount 4 becomes [0, 1, -1, -1]. A
            // stored array that is as long or longer is kept unchanged.
            if (this.NodeIndices.Length < this.NodeCount)
            {
                int[] Old = this.NodeIndices;
                this.NodeIndices = new int[this.NodeCount];
                for (int i = 0; i < Old.Length; i++)
                    this.NodeIndices[i] = Old[i];

                for (int i = Old.Length; i < this.NodeCount; i++)
                    this.NodeIndices[i] = -1;
            }

            // Records the loaded transforms of the collection and of every non-disposed child as
            // the state Reset returns to.
            StoreTransformForReset();
        }

        /// <summary>
        /// Must mirror Read: base data, child count, one container per child, then the slot map.
        /// </summary>
        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);

            bwriter.Write(this.CollectionNodes.Length);
            for (int i = 0; i < this.CollectionNodes.Length; i++)
            {
                GameObjectContainer Container = GameObjectContainer.GetDefaultContainer(this.CollectionNodes[i]);
                Container.Write(bwriter);
            }

            SerialUtilities.Write(bwriter, this.NodeIndices);
        }

        /// <summary>
        /// With no stored data every slot starts empty at -1; NodeCount is again read while the
        /// base constructor is still running.
        /// </summary>
        public GameObjectCollection(GameInstance GameInstance)
            : base(GameInstance)
        {
            this.NodeIndices = new int[this.NodeCount];
            for (int i = 0; i < this.NodeCount; i++)
                this.NodeIndices[i] = -1;
        }
        #endregion // Constructors

        #region Properties
        public override GameItemTypes ItemType { get { return GameItemTypes.BaseCollection; } }
        #endregion // Properties

        #region ABS

        public override void Animate(float SecondsElapsed)
        {
            foreach (GameObject obj in this.CollectionNodes)
            {
                if (!obj.Disposed)
                    obj.Animate(SecondsElapsed);
            }
        }

        public override void SwitchRenderState_Ani()
        {
            base.SwitchRenderState_Ani();

            foreach (GameObject obj in this.CollectionNodes)
            {
                if (!obj.Disposed)
                    obj.SwitchRenderState_Ani();
            }
        }

        public override void SwitchRenderState_Render()
        {
            base.SwitchRenderState_Render();

            foreach (GameObject obj in this.CollectionNodes)
            {
                if (!obj.Disposed)
                    obj.SwitchRenderState_Render();
            }
        }

        Vector3Class temp_min = Vector3Class.Create();
        Vector3Class temp_max = Vector3Class.Create();
        /// <summary>
        /// Starts from an inverted box and widens it with each child's box, so an empty collection
        /// returns Min at float.MaxValue and Max at float.MinValue. temp_min and temp_max are
        /// per-instance scratch vectors reused on every call.
        /// </summary>
        public override void AxisAlignedBoundingBox(Vector3Class Min, Vector3Class Max)
        {
            Min.SetValue(float.MaxValue, float.MaxValue, float.MaxValue);
            Max.SetValue(float.MinValue, float.MinValue, float.MinValue);
            foreach (GameObject obj in this.CollectionNodes)
            {
                obj.AxisAlignedBoundingBox(this.temp_min, this.temp_max);

                Min.X = Math.Min(Min.X, this.temp_min.X);
                Min.Y = Math.Min(Min.Y, this.temp_min.Y);
                Min.Z = Math.Min(Min.Z, this.temp_min.Z);

                Max.X = Math.Max(Max.X, this.temp_max.X);
                Max.Y = Math.Max(Max.Y, this.temp_max.Y);
                Max.Z = Math.Max(Max.Z, this.temp_max.Z);
            }
        }

        /// <summary>
        /// Returns true as soon as one non-disposed child is visible; an empty or fully disposed
        /// collection is never visible.
        /// </summary>
        public override bool IsVisibleByCamera()
        {
            for (int i = 0; i < this.CollectionNodes.Length; i++)
            {
                GameObject Node = this.CollectionNodes[i];
                if (Node.Disposed)
                    continue;
                if (Node.IsVisibleByCamera())
                    return true;
            }
            return false;
        }

        public override bool IsVisibleByCamera(MadMan3D.Definitions.MadCamera.CameraInfo Camera)
        {
            for (int i = 0; i < this.CollectionNodes.Length; i++)
            {
                GameObject Node = this.CollectionNodes[i];
                if (Node.Disposed)
                    continue;
                if (Node.IsVisibleByCamera(Camera))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Relies on each child's VisibleCheckResult from the latest VisibleCheck, so VisibleCheck
        /// must run before this in a frame.
        /// </summary>
        public override void GetDrawableObjects(ExtendableArray<AlphaMeshClass>[] MeshLevels)
        {
            for (int i = 0; i < this.CollectionNodes.Length; i++)
            {
                GameObject Node = this.CollectionNodes[i];
                if (Node.VisibleCheckResult)
                    Node.GetDrawableObjects(MeshLevels);
            }
        }

        #region Logic

        /// <summary>
        /// Every child is checked, including disposed ones, and the collection counts as visible if
        /// any child is.
        /// </summary>
        public override void VisibleCheck()
        {
            bool CheckResult = false;

            for (int i = 0; i < this.CollectionNodes.Length; i++)
            {
                GameObject Node = this.CollectionNodes[i];
                Node.VisibleCheck();
                CheckResult |= Node.VisibleCheckResult;
            }// for nodes

            base.VisibleCheckResult = CheckResult;
        }
        /// <summary>
        /// Collections are not drawn directly; their children's meshes reach the renderer through
        /// GetDrawableObjects, and a direct Draw call throws.
        /// </summary>
        public override void Draw(MadMan3D.Definitions.MadShaders.DrawOrder Level)
        {
            throw new Exception("Collection Logic Error zdoiuj890o");
        }

        /// <summary>
        /// The early return makes a second call do nothing; base state is disposed before the
        /// children.
        /// </summary>
        public override void Dispose()
        {
            if (this.Disposed)
                return;
            base.Dispose();
            foreach (GameObject obj in this.CollectionNodes)
            {
                if (!obj.Disposed)
                    obj.Dispose();
            }
        }

        /// <summary>
        /// The collection's own transform, kept separately so the next move can work out the change
        /// from it.
        /// </summary>
        MatrixClass nonScaledTransform = MatrixClass.CreateFromIdentity();

        public override MatrixClass NonScaledTransform
        {
            get { return nonScaledTransform; }
        }

        /// <summary>
        /// Scratch matrices reused on each call to SetNonScaledTransform.
        /// </summary>
        MatrixClass Update = MatrixClass.CreateFromIdentity();
        MatrixClass tempM2 = MatrixClass.CreateFromIdentity();

        public override void SetNonScaledTransform(MatrixClass Value)
        {
            this.SetNonScaledTransform(Value, true);
        }

        /// <summary>
        /// Update becomes the inverse of the old transform multiplied by the new one, which is the
        /// change between them, and each child's transform is multiplied by it. For pure
        /// translations, moving from (1,0,0) to (3,0,0) gives a shift of (2,0,0), so a child at
        /// (5,0,0) ends at (7,0,0). With MoveCollection false only the stored transform changes and
        /// the children stay where they are.
        /// </summary>
        public virtual void SetNonScaledTransform(MatrixClass Value, bool MoveCollection)
        {
            this.Update.SetAs_Inverse(this.nonScaledTransform);
            this.Update.SetAs_Multiply(this.Update, Value);
            if (MoveCollection)
            {
                for (int i = 0; i < this.CollectionNodes.Length; i++)
                {
                    GameObject Node = this.CollectionNodes[i];
                    if (Node.Disposed)
                        continue;

                    this.tempM2.SetAs_Multiply(Node.NonScaledTransform, this.Update);
                    Node.SetNonScaledTransform(this.tempM2);
                }// for nodes
            }
            // Stored last because the delta above needs the old transform.
            this.nonScaledTransform.SetValue(Value);
        }

        /// <summary>
        /// Setting the flag also sets it on every non-disposed child, replacing any value a child
        /// had; reading returns only the collection's own flag.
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
                foreach (GameObject obj in this.CollectionNodes)
                {
                    if (!obj.Disposed)
                        obj.Enabled = value;
                }
            }
        }
        #endregion // Logic

        #region Animation
        public override void PreAnimate()
        {
            foreach (GameObject obj in this.CollectionNodes)
            {
                if (!obj.Disposed)
                    obj.PreAnimate();
            }
        }
        public override void PostAnimate()
        {
            foreach (GameObject obj in this.CollectionNodes)
            {
                if (!obj.Disposed)
                    obj.PostAnimate();
            }
        }
        public override void PreEvents()
        {
            foreach (GameObject obj in this.CollectionNodes)
            {
                if (!obj.Disposed)
                    obj.PreEvents();
            }
        }
        public override void PostEvents()
        {
            foreach (GameObject obj in this.CollectionNodes)
            {
                if (!obj.Disposed)
                    obj.PostEvents();
            }
        }
        public override void PreRender()
        {
            foreach (GameObject obj in this.CollectionNodes)
            {
                if (!obj.Disposed)
                    obj.PreRender();
            }
        }
        #endregion // Animation

        public override void StoreTransformForReset()
        {
            base.StoreTransformForReset();
            foreach (GameObject obj in this.CollectionNodes)
            {
                if (!obj.Disposed)
                    obj.StoreTransformForReset();
            }
        }
        /// <summary>
        /// Restores the collection and then each non-disposed child to what StoreTransformForReset
        /// last recorded.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            foreach (GameObject obj in this.CollectionNodes)
            {
                if (!obj.Disposed)
                    obj.Reset();
            }
        }
        #endregion // ABS

        public override void OnVisibleCheckResultChanged()
        {
            base.OnVisibleCheckResultChanged();
            foreach (GameObject obj in this.CollectionNodes)
            {
                if (!obj.Disposed)
                    obj.OnVisibleCheckResultChanged();
            }
        }
        #region Object Management/Creation

        /// <summary>
        /// Number of named slots a subclass reserves in NodeIndices; the base class reserves none.
        /// </summary>
        protected virtual int NodeCount { get { return 0; } }

        // Creation
        public int AddObject(GameItemTypes ItemType, EntityNameStruct ItemName)
        {
            // Builds the object from its item type and name, then appends it.
            return this.AddObject(GameObject.Create(this.GameInstance, ItemType, ItemName));
        }

        // Sub Collections
        public int AddObject(EntityNameStruct ItemName, GameObjectCollections.CollectionTypes CollectionType)
        {
            // Loads a sub-collection from its own file through BaseCollection.Create, then appends
            // it.
            return this.AddObject(GameObjectCollections.BaseCollection.Create(this.GameInstance, ItemName, CollectionType));
        }

        // Creation
        public virtual int AddObject(GameObject GO)
        {
            // Copies the children into a new array with the object at the end and returns its
            // index. That index stays correct only until an earlier child is removed.
            GO.ParentObject = this;
            List<GameObject> L = new List<GameObject>(this.CollectionNodes);
            L.Add(GO);
            this.CollectionNodes = L.ToArray();

            return this.CollectionNodes.Length - 1;
        }

        /// <summary>
        /// Removes the object without disposing it and returns it, so the caller decides what
        /// happens to it; later children move down one place.
        /// </summary>
        public virtual GameObject RemoveObject(int Index)
        {
            GameObject GO = this.CollectionNodes[Index];

            List<GameObject> L = new List<GameObject>(this.CollectionNodes);
            L.RemoveAt(Index);
            this.CollectionNodes = L.ToArray();

            UpdateIndicesOnRemove(Index);

            return GO;
        }

        /// <summary>
        /// A slot that held the removed index becomes -1, and slots holding higher indices drop by
        /// one; [0, 2, 3] after removing index 2 becomes [0, -1, 2].
        /// </summary>
        protected void UpdateIndicesOnRemove(int Index)
        {
            for (int i = 0; i < this.NodeIndices.Length; i++)
            {
                if (this.NodeIndices[i] == Index)
                    this.NodeIndices[i] = -1;
                if (this.NodeIndices[i] > Index)
                    this.NodeIndices[i]--;
            }
        }

        /// <summary>
        /// Replaces the object in one slot. Any current occupant is removed and disposed, which
        /// also sets the slot to -1. A new object is added only if the name is non-null and valid
        /// for the item type, so a null or invalid name leaves the slot empty. NodeIndex must be
        /// below the length of NodeIndices.
        /// </summary>
        public void Creation_Set(EntityNameStruct ItemName, int NodeIndex, GameItemTypes ItemType)
        {
            if (this.NodeIndices[NodeIndex] >= 0)
                this.RemoveObject(this.NodeIndices[NodeIndex]).Dispose();

            if (ItemName != null && ItemName.IsValid(this.GameInstance, ItemType))
                this.NodeIndices[NodeIndex] = this.AddObject(ItemType, ItemName);
        }

        // For subCollections
        public void Creation_Set(EntityNameStruct ItemName, int NodeIndex, GameObjectCollections.CollectionTypes CollectionType)
        {
            // Same replacement as above, but validity is checked against the base collection item
            // type, and the new child is loaded as a sub-collection of the given kind.
            if (this.NodeIndices[NodeIndex] >= 0)
                this.RemoveObject(this.NodeIndices[NodeIndex]).Dispose();

            if (ItemName != null && ItemName.IsValid(this.GameInstance, GameItemTypes.BaseCollection))
                this.NodeIndices[NodeIndex] = this.AddObject(ItemName, CollectionType);
        }

        /// <summary>
        /// A null object just empties the slot.
        /// </summary>
        public void Creation_Set(GameObject GameObject, int NodeIndex)
        {
            if (this.NodeIndices[NodeIndex] >= 0)
                this.RemoveObject(this.NodeIndices[NodeIndex]).Dispose();

            if (GameObject != null)
                this.NodeIndices[NodeIndex] = this.AddObject(GameObject);
        }

        #endregion // Object Management/Creation

        /// <summary>
        /// Appends this object's debug text, then each child's text one tab deeper, so nested
        /// collections indent by level.
        /// </summary>
        public override string DebugFun2(string Str, string Tab)
        {
            Str = base.DebugFun2(Str, Tab);
            Tab += "\t";
            foreach (GameObject p in this.CollectionNodes)
            {
                Str = p.DebugFun2(Str, Tab);
            }
            return Str;
        }
    }
}
