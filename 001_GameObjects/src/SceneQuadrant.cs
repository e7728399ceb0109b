/*
 * Stores game objects in a tree of spatial cells built on Quadrant, placing each object in a cell
 * by its bounding box and keeping a back link from the object to its cell. Each frame VisibleCheck
 * tests the cells against the render controller's camera, marks cells and objects, and gathers the
 * objects to animate. The first GatherMeshes overload relies on those marks to collect drawables
 * and visible objects, so it must run after VisibleCheck. The base class drives splitting and
 * trimming through the overridden count, reinsert, new-cell, trim and merge members.
 */
using System.Collections.Generic;
using MadMan3D.Definitions;
using Utilities;
using Base3DWrappers;
using GameObjects.Entity;
using MadMan3DPhysics.Primitives;

namespace GameObjects
{
    public class SceneQuadrant : Quadrant
    {
        public bool IsVisible = false;

        private GameInstance GameInstance = null;

        /// <summary>
        /// Objects stored directly in this cell, not in its subquadrants.
        /// </summary>
        private ExtendableArray<GameObjects.Entity.GameObject> SceneNodes = new ExtendableArray<GameObject>();

        /// <summary>
        /// Scratch bounds reused by every AddItemCheck call on this cell, so no vectors are
        /// allocated per insert.
        /// </summary>
        private Vector3Class AddMin = Vector3Class.Create();
        private Vector3Class AddMax = Vector3Class.Create();

        /// <summary>
        /// Every cell starts with a limit of 15 items; without partitioning the limit becomes
        /// int.MaxValue, so the item count can never exceed it. Only a partitioned top-level cell
        /// creates its partitions here, and cells made through CreateNewQuadrant pass TopLevel
        /// false.
        /// </summary>
        public SceneQuadrant(GameInstance GameInstance, Vector3Class QuadrantMin, Vector3Class QuadrantMax, bool Partition, bool TopLevel)
            : base(QuadrantMin, QuadrantMax)
        {
            this.GameInstance = GameInstance;
            this.MaxItemsPerQuad = 15;


            if (!Partition)
            {
                MaxItemsPerQuad = int.MaxValue;
                return;
            }

            if (TopLevel)
            {
                CreatePartitions();
            }
        }

        /// <summary>
        /// Objects flagged TopLevel stay in this cell without a bounds test; for the others, their
        /// box is computed and the base AddItemCheck picks the cell to hold them. The chosen cell
        /// is stored in MyQuadrant so the object can later be removed from the right list.
        /// </summary>
        public void AddItemCheck(GameObjects.Entity.GameObject GameObject)
        {
            SceneQuadrant AddTo = this;

            if (!GameObject.TopLevel)
            {
                GameObject.AxisAlignedBoundingBox(AddMin, AddMax);

                AddTo = (SceneQuadrant)AddItemCheck(AddMin, AddMax);
            }

            AddTo.SceneNodes.Add(GameObject);
            GameObject.MyQuadrant = AddTo;
        }

        protected override Quadrant CreateNewQuadrant(Vector3Class QuadrantMin, Vector3Class QuadrantMax)
        {
            // New cells always partition and are never top level, so they do not build partitions
            // at construction.
            return new SceneQuadrant(this.GameInstance, QuadrantMin, QuadrantMax, true, false);
        }

        protected override int ItemCount
        {
            get
            {
                return this.SceneNodes.Count;
            }
        }

        protected override void ReInsertItems()
        {
            // The list is swapped out before reinserting so AddItemCheck adds to a fresh list
            // rather than the one being walked.
            ExtendableArray<GameObjects.Entity.GameObject> reinsert = this.SceneNodes;
            this.SceneNodes = new ExtendableArray<GameObjects.Entity.GameObject>();

            for (int i = 0; i < reinsert.Count; i++)
            {
                this.AddItemCheck(reinsert[i]);
            }
        }

        public void VisibleCheck(ExtendableArray<GameObjects.Entity.GameObject> AnimateObjects)
        {
            this.VisibleCheck(false, AnimateObjects);
        }

        /// <summary>
        /// An invisible cell marks all its objects not visible and passes AlreadyGone down, so its
        /// whole subtree is marked invisible without further camera tests. In a visible cell each
        /// object runs its own check and animated ones are appended to AnimateObjects.
        /// </summary>
        private void VisibleCheck(bool AlreadyGone, ExtendableArray<GameObjects.Entity.GameObject> AnimateObjects)
        {
            if (AlreadyGone)
                IsVisible = false;
            else
                IsVisible = GameInstance.RenderController.Camera.IsVisibleByCamera(this.QuadrantMin, this.QuadrantMax);

            if (!IsVisible)
            {
                for (int i = 0; i < this.SceneNodes.Count; i++)
                {
                    this.SceneNodes.BaseArray[i].VisibleCheckResult = false;
                }

                for (int i = 0; i < SubQuadrants.Count; i++)
                {
                    ((SceneQuadrant)SubQuadrants[i]).VisibleCheck(true, AnimateObjects);
                }

                return;
            }

            for (int i = 0; i < SceneNodes.Count; i++)
            {
                this.SceneNodes.BaseArray[i].VisibleCheck();

                if (this.SceneNodes.BaseArray[i].DoAnimate)
                {
                    AnimateObjects.Add(this.SceneNodes.BaseArray[i]);
                }
            }

            for (int i = 0; i < SubQuadrants.Count; i++)
            {
                ((SceneQuadrant)SubQuadrants[i]).VisibleCheck(false, AnimateObjects);
            }
        }

        /// <summary>
        /// Uses the IsVisible and VisibleCheckResult marks left by VisibleCheck and does no camera
        /// test itself; this cell's own IsVisible is not checked, only its subquadrants'.
        /// </summary>
        public void GatherMeshes(ExtendableArray<AlphaMeshClass>[] MeshLevels, ExtendableArray<GameObjects.Entity.GameObject> VisibleObjects)
        {
            for (int i = 0; i < this.SceneNodes.Count; i++)
            {
                GameObjects.Entity.GameObject go = this.SceneNodes.BaseArray[i];

                if (go.VisibleCheckResult)
                {
                    go.GetDrawableObjects(MeshLevels);
                    VisibleObjects.Add(go);
                }
            }

            for (int i = 0; i < SubQuadrants.Count; i++)
            {
                if (((SceneQuadrant)SubQuadrants[i]).IsVisible) // already had a visible check
                {
                    ((SceneQuadrant)SubQuadrants[i]).GatherMeshes(MeshLevels, VisibleObjects);
                }
            }
        }

        /// <summary>
        /// Tests a separate camera as it goes, per cell and per object, and leaves the visibility
        /// marks untouched, so it needs no earlier VisibleCheck.
        /// </summary>
        public void GatherMeshes(ExtendableArray<AlphaMeshClass>[] GatherObjects, MadMan3D.Definitions.MadCamera.CameraInfo Camera)
        {
            if (!Camera.IsVisibleByCamera(QuadrantMin, QuadrantMax))
                return;

            for (int i = 0; i < SceneNodes.Count; i++)
            {
                if (SceneNodes.BaseArray[i].IsVisibleByCamera(Camera))
                {
                    SceneNodes.BaseArray[i].GetDrawableObjects(GatherObjects);
                }
            }

            for (int i = 0; i < SubQuadrants.Count; i++)
            {
                ((SceneQuadrant)SubQuadrants[i]).GatherMeshes(GatherObjects, Camera);
            }
        }

        /// <summary>
        /// Clears back links before emptying each list, down the whole tree; the subquadrants
        /// themselves stay in place.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < this.SceneNodes.Count; i++)
            {
                this.SceneNodes[i].MyQuadrant = null;
            }
            this.SceneNodes.ClearAndNull(null);

            for (int i = 0; i < this.SubQuadrants.Count; i++)
            {
                ((SceneQuadrant)this.SubQuadrants[i]).Clear();
            }
        }

        /// <summary>
        /// Removes only from this cell's own list, so it has to be called on the cell held in the
        /// object's MyQuadrant.
        /// </summary>
        public void RemoveItem(GameObject gameObject)
        {
            this.SceneNodes.RemoveObj(gameObject);

            gameObject.MyQuadrant = null;
        }

        public void DebugDraw(RenderControllerInterface RenderController, bool Solid)
        {
            Vector3Class sides = Vector3Class.Create();
            sides.SetAs_Subtract(this.QuadrantMax, this.QuadrantMin);

            Box_Geometry box_geo = new Box_Geometry(MatrixClass.CreateFromIdentity(), Vector3Class.Create(), sides);

            // Halving the size and adding the minimum gives the box centre: min (0,0,0) and max
            // (10,4,10) give size (10,4,10) and centre (5,2,5).
            float Broken_direction = 0.5f;

            sides.SetAs_Multiply(sides, ref Broken_direction);
            sides.SetAs_Add(sides, this.QuadrantMin);

            box_geo.UpdateWorld(sides, MatrixClass.CreateFromIdentity());

            box_geo.DebugDraw(RenderController, new ColorClass((byte)100, (byte)255, (byte)0, (byte)0), !Solid, Solid);
        }

        /// <summary>
        /// Collects leaf cells reached through visible subquadrants; a cell with no subquadrants
        /// adds itself whatever its own IsVisible.
        /// </summary>
        internal void DebugGetActiveQuadrants(List<SceneQuadrant> ret)
        {
            if (SubQuadrants.Count>0)
            {
                for (int i = 0; i < SubQuadrants.Count; i++)
                {
                    if (((SceneQuadrant)SubQuadrants[i]).IsVisible)
                        ((SceneQuadrant)SubQuadrants[i]).DebugGetActiveQuadrants(ret);
                }
            }
            else
            {
                ret.Add(this);
            }
        }

        /// <summary>
        /// A cell can be trimmed when it holds no objects directly.
        /// </summary>
        protected override bool DoTrimQuadrant
        {
            get { return SceneNodes.Count == 0; }
        }

        /// <summary>
        /// Back links are pointed at this cell before the objects are appended, so every merged
        /// object refers to the cell that now holds it.
        /// </summary>
        protected override void MergeWithSubQuad(Quadrant SubQuad)
        {
            for(int i=0;i<((SceneQuadrant)SubQuad).SceneNodes.Count;i++)
            {
                ((SceneQuadrant)SubQuad).SceneNodes[i].MyQuadrant = this;
            }

            SceneNodes.AddRange(((SceneQuadrant)SubQuad).SceneNodes);
        }

        /// <summary>
        /// Builds an indented text tree, one line per cell with q and its direct object count, one
        /// extra tab per level; a root holding 2 objects with one empty child gives q 2, then a tab
        /// and q 0.
        /// </summary>
        public static string RecursiveDebugFun(string currentstr, SceneQuadrant CurrentQuadrant, string CurrentTab)
        {
            currentstr += CurrentTab + "q " + CurrentQuadrant.SceneNodes.Count + "\r\n";
            for (int i = 0; i < CurrentQuadrant.SubQuadrants.Count; i++)
            {
                currentstr = RecursiveDebugFun(currentstr, (SceneQuadrant)CurrentQuadrant.SubQuadrants[i], CurrentTab + "\t");
            }
            return currentstr;
        }
    }
}
