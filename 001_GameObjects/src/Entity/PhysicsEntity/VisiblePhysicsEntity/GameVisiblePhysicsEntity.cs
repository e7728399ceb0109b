/*
 * Physics entity that also renders. Each instance owns one AlphaMeshClass entry; when asked for
 * drawable objects, it adds that same entry to every draw-order list its subclass accepts through
 * UseDrawOrder, and to the shadow list when it casts shadows. Serialization appends a shadow flag
 * and a mesh transform after the physics data, in the order the stream constructor reads them.
 */
using Base3DWrappers;
using MadMan3D.Definitions.MadShaders;
using MadMan3DPhysics.Primitives;

 
namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity
{
    /// <summary>
    /// A Model with a Collision Body
    /// It can also contain Connectors
    /// </summary>
    public abstract class GameVisiblePhysicsEntity : GamePhysicsEntity
    {
        #region Properties
        public static bool AlwaysUpdateShaderTest = false;

        /// <summary>
        /// Single render entry created with distance float.MaxValue; it is added to as many lists
        /// as the draw orders accept.
        /// </summary>
        protected AlphaMeshClass myAMC;

        protected bool castsShadow = false;

        protected bool isShadowed = false;

        public Base3DWrappers.MatrixClass MeshTransform;

        #endregion
        #region Object Creation and Destruction
        protected GameVisiblePhysicsEntity(GameInstance GameInstance)
            : base(GameInstance)
        {
            MeshTransform = MatrixClass.CreateFromIdentity();
            myAMC = new AlphaMeshClass(this, float.MaxValue);
        }
        public GameVisiblePhysicsEntity(GameVisiblePhysicsEntity BaseEntity)
            : base(BaseEntity)
        {
            MeshTransform = BaseEntity.MeshTransform;
            castsShadow = BaseEntity.castsShadow;
            myAMC = new AlphaMeshClass(this, float.MaxValue);
        }

        public GameVisiblePhysicsEntity(GameInstance MojiWorldInstance, System.IO.BinaryReader breader, EntityNameStruct ItemName)
            : base(MojiWorldInstance, breader, ItemName)
        {
            // The order must match Write: shadow flag first, then the mesh matrix.
            castsShadow = breader.ReadBoolean();
            MeshTransform = Utilities.SerialUtilities.ReadMatrix(breader);
            myAMC = new AlphaMeshClass(this, float.MaxValue);
        }
        public override void Write(System.IO.BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write(castsShadow);
            Utilities.SerialUtilities.Write(bwriter, MeshTransform);
        }
        #endregion
        #region Properties
        /// <summary>
        /// Disabled entities report no shadow even when the stored flag is set; the setter changes
        /// only the stored flag.
        /// </summary>
        public bool CastsShadow
        {
            get
            {
                return Enabled && castsShadow;
            }
            set
            {
                castsShadow = value;
            }
        }
        public abstract bool IsShadowed
        {
            get;
        }

        public abstract bool IsAlphaBlended
        {
            get;
        }

        protected virtual bool InsertAtFront
        {
            get
            {
                return false;
            }
        }

        #endregion
        #region Drawing


        /// <summary>
        /// InsertAtFront puts the entry first only when the list already has items. An empty list
        /// just gets it added, which gives the same result.
        /// </summary>
        private void UpdateDrawableObjects(Utilities.ExtendableArray<AlphaMeshClass>[] MeshLevels, int Index)
        {
            if (InsertAtFront && MeshLevels[Index].Count > 0)
            {
                MeshLevels[Index].Insert(0, myAMC);
            }
            else
            {
                MeshLevels[Index].Add(myAMC);
            }
        }

        public override void GetDrawableObjects(Utilities.ExtendableArray<AlphaMeshClass>[] MeshLevels)
        {
            if (UseDrawOrder(DrawOrder.BasicModels))
            {
                UpdateDrawableObjects(MeshLevels, (int)DrawOrder.BasicModels);
            }

            if (UseDrawOrder(DrawOrder.FirstPerson))
            {
                UpdateDrawableObjects(MeshLevels, (int)DrawOrder.FirstPerson);
            }

            if (UseDrawOrder(DrawOrder.HUD))
            {
                UpdateDrawableObjects(MeshLevels, (int)DrawOrder.HUD);
            }

            if (UseDrawOrder(DrawOrder.ParticleMachine_Ground))
            {
                UpdateDrawableObjects(MeshLevels, (int)DrawOrder.ParticleMachine_Ground);
            }

            if (UseDrawOrder(DrawOrder.ParticleMachine_AboveWaterHorzFlip))
            {
                // The entry's distance is refreshed only for this draw order. For the others it
                // keeps its previous value, starting at float.MaxValue.
                myAMC.dist = RenderMinDistanceToCameraSquared;
                UpdateDrawableObjects(MeshLevels, (int)DrawOrder.ParticleMachine_AboveWaterHorzFlip);
            }

            if (UseDrawOrder(DrawOrder.ParticleMachine_AboveWater))
            {
                UpdateDrawableObjects(MeshLevels, (int)DrawOrder.ParticleMachine_AboveWater);
            }

            if (UseDrawOrder(DrawOrder.ParticleMachine_BelowWater))
            {
                UpdateDrawableObjects(MeshLevels, (int)DrawOrder.ParticleMachine_BelowWater);
            }

            if (UseDrawOrder(DrawOrder.ParticleMachine_BelowWaterHorzFlip))
            {
                UpdateDrawableObjects(MeshLevels, (int)DrawOrder.ParticleMachine_BelowWaterHorzFlip);
            }

            // Uses CastsShadow, so disabled entities are left out of the shadow list.
            if (CastsShadow)
            {
                UpdateDrawableObjects(MeshLevels, (int)DrawOrder.Shadow);
            }
        }


        public abstract void SetAlpha(float Alpha);

        /// <summary>
        /// Subclasses may override this; by default every instance follows the static
        /// AlwaysUpdateShaderTest switch.
        /// </summary>
        protected virtual bool AlwaysUpdateShader
        {
            get
            {
                return AlwaysUpdateShaderTest;
            }
        }

        public abstract bool UseDrawOrder(MadMan3D.Definitions.MadShaders.DrawOrder DrawOrder);

        protected virtual bool ShareEffects
        {
            get
            {
                return false;
            }
        }
        #endregion
    }
}
