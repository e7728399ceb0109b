/*
 * Groups game objects so that each node has a ComplexItem at the same index, and passes the
 * collection's reset, visibility, animation and stored-transform calls on to every item. AddObject
 * and RemoveObject keep both arrays the same length, and Write refuses to save when they differ.
 * When the user character touches a trigger volume that is one of the nodes, every item is told
 * that node's index is set on collision begin and cleared on collision end. Lock stops item
 * animation; UnLock first records the nodes' current transforms as the reset pose. When no node is
 * visible by itself, visibility falls back to testing the items' combined bounding box.
 */
using System;
using System.Collections.Generic;
using GameObjects;
using GameObjects.Entity;
using MadMan3DPhysics;
using Base3DWrappers;
using System.IO;

namespace GameObjectCollections.InteractiveObjects
{
    public class ComplexCollection : BaseCollection
    {					    
        public override CollectionTypes CollectionType
        {
				get	{ return CollectionTypes.ComplexCollection; }
        }

        /// <summary>
        /// The array starts empty rather than null, so every loop simply runs zero times before
        /// items exist.
        /// </summary>
        public ComplexItem[] ComplexItems = new ComplexItem[0];

        public ComplexCollection(GameInstance GameInstance)
            : base(GameInstance)
        {            
            ItemName.Name = "ComplexCollection";            
        }
	
        public override void Reset()
        {
            base.Reset();

            for (int iLoop = 0; iLoop < ComplexItems.Length; iLoop++)
            {
                ComplexItems[iLoop].Reset();
            }
        }

		public override void OnVisibleCheckResultChanged()
		{
			base.OnVisibleCheckResultChanged();

			for (int iLoop = 0; iLoop < ComplexItems.Length; iLoop++)
			{
				ComplexItems[iLoop].OnVisibleCheckResultChanged(VisibleCheckResult);
			}
		}

        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);
            // While locked, the base collection still animates but the items do not.
            if (Locked) return;

            for (int iLoop = 0; iLoop < ComplexItems.Length; iLoop++)
            {
                ComplexItems[iLoop].Animate(SecondsElapsed);
            }
        }

        public override void StoreTransformForReset()
        {
            base.StoreTransformForReset();

            for (int iLoop = 0; iLoop < ComplexItems.Length; iLoop++)
            {
                ComplexItems[iLoop].StoreTransformForReset();
            }
        }

	    public override int AddObject(GameObject GO)
	    {
		    int temp = base.AddObject(GO);

		    // Appends an Empty item bound to the index the base returns, keeping one item per
		    // node.
		    List<ComplexItem> LComplexItems = new List<ComplexItem>(ComplexItems);
		    LComplexItems.Add(new Empty(GameInstance, this, temp));
		    ComplexItems = LComplexItems.ToArray();

		    return temp;
	    }

	    public override GameObject RemoveObject(int Index)
	    {
		    // Every remaining item is told the removed index so it can adjust the indices it
		    // holds. E.g. removing index 1 of 3 leaves the items for old nodes 0 and 2, and both
		    // are passed 1.
		    List<ComplexItem> LComplexItems = new List<ComplexItem>(ComplexItems);
		    LComplexItems.RemoveAt(Index);
		    ComplexItems = LComplexItems.ToArray();

		    for (int iLoop = 0; iLoop < ComplexItems.Length; iLoop++)
			    ComplexItems[iLoop].ItemRemoved(Index);

		    return base.RemoveObject(Index);
	    }

        private bool Locked = false;
        public void UnLock()
        {
            // The current node transforms become the reset pose, so the Reset that follows keeps
            // the present placement.
            for (int iLoop = 0; iLoop < CollectionNodes.Length; iLoop++)
            {
                CollectionNodes[iLoop].StoreTransformForReset();
            }

            Reset();

            Locked = false;
        }

        public void Lock()
        {
            Locked = true;
            Reset();
        }

        Vector3Class temp_min = Vector3Class.Create();
        Vector3Class temp_max = Vector3Class.Create();

        Vector3Class Min = Vector3Class.Create();
        Vector3Class Max = Vector3Class.Create();
        /// <summary>
        /// Min starts at MaxValue and Max at MinValue, so the first item's box replaces them; with
        /// no nodes the box stays inverted. The loop counts nodes but indexes items, so the two
        /// arrays must be the same length.
        /// </summary>
        public override void AxisAlignedBoundingBox(Vector3Class Min, Vector3Class Max)
        {
            Min.SetValue(float.MaxValue, float.MaxValue, float.MaxValue);
            Max.SetValue(float.MinValue, float.MinValue, float.MinValue);

            for (int iLoop = 0; iLoop < CollectionNodes.Length; iLoop++)
            {                
                ComplexItems[iLoop].AxisAlignedBoundingBox(temp_min, temp_max);

                Min.X = Math.Min(Min.X, temp_min.X);
                Min.Y = Math.Min(Min.Y, temp_min.Y);
                Min.Z = Math.Min(Min.Z, temp_min.Z);

                Max.X = Math.Max(Max.X, temp_max.X);
                Max.Y = Math.Max(Max.Y, temp_max.Y);
                Max.Z = Math.Max(Max.Z, temp_max.Z);
            }
        }

        public override void VisibleCheck()
        {
            bool AtLeastOneVisible = false;

            for (int iLoop = 0; iLoop < CollectionNodes.Length; iLoop++)
            {
                GameObject Node = CollectionNodes[iLoop];
                Node.VisibleCheck();
                AtLeastOneVisible = AtLeastOneVisible || Node.VisibleCheckResult;
            }

            // The combined box is tested only when no node passed its own check, e.g. when each
            // piece is culled but the box still reaches into view.
            if (!AtLeastOneVisible)
            {
                AxisAlignedBoundingBox(Min, Max);
                if (GameInstance.RenderController.Camera.IsVisibleByCamera(Min, Max))
                    AtLeastOneVisible = true;
            }

            VisibleCheckResult = AtLeastOneVisible;
        }

        /// <summary>
        /// Returns the index of the node that is the trigger volume the user character hit. It
        /// returns -1 when the other object is not under a user character or when the hit body's
        /// parent is not a trigger volume. A trigger volume that is not one of this collection's
        /// nodes throws.
        /// </summary>
        private int GetHitTrigger(Body HitBody, GameObject GameObject)
        {
            if (!(GameObject.TopLevelParent is CharacterController.UserCharacter))
                return -1;

            GameObject GO = (GameObject)HitBody.ParentObject;

            if (GO.ParentObject == null)
                return -1;

            if (!(GO.ParentObject is InteractiveVolume))
                return -1;

            if (!((InteractiveVolume)GO.ParentObject).IsIType(InteractiveVolume.InteractiveVolumeTypes.Trigger))
                return -1;

            for (int iLoop = 0; iLoop < CollectionNodes.Length; iLoop++)
            {
                if (CollectionNodes[iLoop] == GO.ParentObject)
                    return iLoop;
            }

            throw new Exception("WTF kuhd98");
        }

        public override void OnCollisionBegin(Body HitBody, GameObject GameObject, Utilities.ExtendableArray<ContactInfo> Info)
        {
            base.OnCollisionBegin(HitBody, GameObject, Info);

            int index = GetHitTrigger(HitBody, GameObject);
            if (index >= 0)
            {
                // Every item receives the same trigger index; OnCollisionEnd mirrors this with
                // false.
                for (int iLoop = 0; iLoop < CollectionNodes.Length; iLoop++)
                {
                    ComplexItems[iLoop].SetTrigger(index, true);
                }
            }
        }

        public override void OnCollisionEnd(Body HitBody, GameObject GameObject)
        {
            base.OnCollisionEnd(HitBody, GameObject);

            int index = GetHitTrigger(HitBody, GameObject);
            if (index >= 0)
            {
                for (int iLoop = 0; iLoop < CollectionNodes.Length; iLoop++)
                {
                    ComplexItems[iLoop].SetTrigger(index, false);
                }
            }
        }

        public ComplexCollection(GameInstance GameInstance, BinaryReader breader, GameObjects.EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            {
                // The item count follows the base data in the stream, matching Write's order, and
                // each item is created with its own index.
                ComplexItems = new ComplexItem[breader.ReadInt32()];
                for (int iLoop = 0; iLoop < ComplexItems.Length; iLoop++)
                {
                    ComplexItems[iLoop] = ComplexItem.Create(GameInstance, this, iLoop, breader);
                }
            }
        }

        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);

            // Items are paired with nodes by position when loaded, so mismatched lengths stop the
            // save.
            if (ComplexItems.Length != CollectionNodes.Length) throw new Exception("ComplexItems.Length logic error sert34");
            bwriter.Write(ComplexItems.Length);
            for (int iLoop = 0; iLoop < ComplexItems.Length; iLoop++)
            {
                ComplexItems[iLoop].Write(bwriter);
            }
        }
    }
}
