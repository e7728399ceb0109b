/*
 * Wraps a single thorn body in a collection that can grow into place and split bubbles. Grow saves
 * the body's mesh transform, marks the physics body empty and enables the thorn. Each Animate call
 * then scales the mesh from zero to full size while lowering it from a raised offset over two
 * seconds. When growth ends, the saved transform is restored and the empty override is cleared. A
 * collision while enabled and not growing, with any part of a BubbleCollection, splits the hit
 * bubble at the contact point and disables the thorn again.
 */
using System;

namespace GameObjectCollections.CharacterController
{
    public class Thorn : BaseCollection
    {

        public override CollectionTypes CollectionType { get { return CollectionTypes.Thorn; } }

        bool Growing;
        float GrowTimer;

        /// <summary>
        /// Holds the mesh transform captured at the start of Grow; each growth frame is built from
        /// it, and it is restored when growth ends.
        /// </summary>
        Base3DWrappers.MatrixClass GrowMeshTransform = Base3DWrappers.MatrixClass.Create();

        Base3DWrappers.Vector3Class tempV1 = Base3DWrappers.Vector3Class.Create();
        Base3DWrappers.Vector3Class tempV2 = Base3DWrappers.Vector3Class.Create();
        Base3DWrappers.Vector3Class tempV3 = Base3DWrappers.Vector3Class.Create();

        public Thorn(GameObjects.GameInstance GameInstance, GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.GameBody Thorn)
            : base(GameInstance)
        {
            AddObject(Thorn);

            Init();
        }

        private void Init()
        {
            // Collisions must be reported for OnCollisionBegin to see bubbles; the thorn starts
            // disabled until Grow is called.
            ThornBody.PhysicsBody.ReportCollisions = true;
            ThornBody.Enabled = false;
        }

        /// <summary>
        /// The constructor adds exactly one object, so index 0 is the thorn body.
        /// </summary>
        public GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.GameBody ThornBody { get { return CollectionNodes[0].AsBody; } }

        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                // Assigns base.Enabled only when the value changes, so repeated sets with the same
                // value do nothing.
                if (base.Enabled != value)
                {
                    base.Enabled = value;
                }
            }
        }

        public override Base3DWrappers.MatrixClass NonScaledTransform
        {
            get
            {
                return ThornBody.NonScaledTransform;
            }
        }

        public override void OnCollisionBegin(MadMan3DPhysics.Body HitBody, GameObjects.Entity.GameObject GameObject, Utilities.ExtendableArray<MadMan3DPhysics.ContactInfo> Info)
        {
            base.OnCollisionBegin(HitBody, GameObject, Info);

            // Hits are ignored while the thorn is growing and while its body is disabled.
            if (Growing) return;
            if (!ThornBody.Enabled) return;

            if (GameObject.TopLevelParent is BubbleCollection)
            {
                BubbleCollection bubbleCollection = (BubbleCollection)GameObject.TopLevelParent;

                // The hit object's grandparent is cast to Bubble and split at the position of the
                // first contact.
                bubbleCollection.Split((Bubble)GameObject.ParentObject.ParentObject, Info[0].Pos);

                // Disabling after the split stops the same thorn from splitting again until Grow
                // enables it.
                this.ThornBody.Enabled = false;

                if (Growing)
                {
                    this.Growing = false;
                    this.ThornBody.MeshTransform.SetValue(GrowMeshTransform);
                }
            }
        }

        public bool Active { get { return ThornBody.Enabled; } }

        float ReleasingSizeMin { get { return 0; } }

        float GrowTime { get { return 2; } }

        public void Grow()
        {
            // A Grow call during growth is ignored, so the timer and the saved transform are not
            // reset midway.
            if (Growing) return;

            Growing = true;

            ThornBody.HideUntilRenderSwitch = true;
            // The physics body stays marked empty until AnimateGrow finishes.
            ThornBody.PhysicsBody.EmptyOverride = true;

            // Captured before AnimateGrow(0) overwrites MeshTransform; otherwise the scaled-down
            // frame would become the saved target.
            GrowMeshTransform.SetValue(ThornBody.MeshTransform);

            GrowTimer = 0;

            // Applies the zero-time frame at once: scale 0 and a vertical offset of 3.
            AnimateGrow(0);

            ThornBody.Enabled = true;
            this.Enabled = true;
        }

        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);

            AnimateGrow(SecondsElapsed);
        }

        private void AnimateGrow(float SecondsElapsed)
        {

            if (!Growing) return;

            GrowTimer += SecondsElapsed;

            if (GrowTimer < GrowTime)
            {
                // At GrowTimer 0.5, t is 0.25, so the mesh is scaled to a quarter and raised by
                // 2.25 (3 × 0.75); the offset reaches 0 as t reaches 1.
                float t = GrowTimer / GrowTime;

                Base3DWrappers.GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_Scaling(t, t, t);

                t = 3 * (1 - t);

                Base3DWrappers.GlobalTempValues.AnimateThread.TempMatrix_2.SetAs_Translation(0, t, 0);
                this.ThornBody.MeshTransform.SetAs_Multiply(Base3DWrappers.GlobalTempValues.AnimateThread.TempMatrix_1, GrowMeshTransform, Base3DWrappers.GlobalTempValues.AnimateThread.TempMatrix_2);
            }
            else
            {
                // Once GrowTimer reaches GrowTime, the saved transform is restored exactly instead
                // of relying on the last interpolated frame.
                this.ThornBody.MeshTransform.SetValue(GrowMeshTransform);

                ThornBody.PhysicsBody.EmptyOverride = false;

                this.Growing = false;
            }
        }
    }
}
