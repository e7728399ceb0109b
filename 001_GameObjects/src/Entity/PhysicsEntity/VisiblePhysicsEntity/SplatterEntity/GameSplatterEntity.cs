/*
 * Wraps a Splatter as a visible physics entity that is drawn only in the half-transparent pass, at
 * the entity's position. Setting a splatter rescales the physics body's first debug primitive from
 * the splatter's radius and asks the rigid body to refresh its primitives. Saving writes the base
 * entity data followed by the splatter, and the reading constructor reads them back in that order.
 */
using System.IO;
using MadMan3DPhysics;
using Microsoft.Xna.Framework;
using MadMan3D.Definitions.MadShaders;
using MadMan3D.Definitions.MadSplatter;
using MadMan3D.Definitions;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.SplatterEntity
{
    public class GameSplatterEntity : GameVisiblePhysicsEntity
    {
        protected Splatter Splatter;
        public GameSplatterEntity(Splatter Splatter, GameInstance GameInstance)
            : base(GameInstance)
        {
            UpdateSplatter(Splatter);
        }

        #region Splatter

        protected void UpdateSplatter(Splatter Splatter)
        {
            this.Splatter = Splatter;
            // Every axis gets Radius times FloatMath.ROOT2; the inherited tempV is reused to hold
            // the scaling vector.
            float v = Splatter.Radius * Utilities.FloatMath.ROOT2;
            tempV.SetValue(v,v,v);
            // Requires the body to have at least one debug primitive and to be a RigidBody,
            // otherwise the index or the cast fails.
            PhysicsBody.DebugPrimitives[0].SetScaling(tempV);
            ((RigidBody)PhysicsBody).OnUpdatePrimitives();
        }
        public Splatter GetSplatter()
        {
            return Splatter;
        }
        public void SetSplatter(Splatter Splatter)
        {
            UpdateSplatter(Splatter);
        }
        #endregion

        protected GameSplatterEntity(GameSplatterEntity BaseBody)
            : base(BaseBody)
        {
            this.Splatter = BaseBody.Splatter;
        }

        public GameSplatterEntity(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader,ItemName)
        {
            // Reads the splatter after the base entity fields, matching Write; this path assigns
            // the field directly and does not rescale the debug primitive.
            Splatter = new Splatter(breader, GameInstance.RenderController);
        }

        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            Splatter.Write(bwriter);
        }

        #region GameEntity Methods

        #region Properties

        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.SplatterEntity; }
        }

        #endregion

        #region Virtual Methods

        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);
            Splatter.Animate(SecondsElapsed);
        }
        public override void Reset()
        {
            // Only the splatter is reset; base.Reset is not called here.
            Splatter.Reset();
        }
        public override void Draw(DrawOrder Level)
        {
            if (Level == DrawOrder.HalfTransparent)
            {
                // Copies the entity's position into the splatter just before rendering, so the
                // splatter follows the physics body.
                Splatter.Position.SetValue(Position);
                GameInstance.RenderController.RenderSplatter(Splatter);
            }
        }
        public override void Dispose()
        {
            base.Dispose();
            Splatter.Dispose(GameInstance.RenderController);
        }

        public override bool UseDrawOrder(DrawOrder DrawOrder)
        {
            // Matches the single pass that Draw handles.
            return DrawOrder == DrawOrder.HalfTransparent;
        }

        public override bool IsAlphaBlended
        {
            get { return false; }
        }

        public override bool IsShadowed
        {
            get { return false; }
        }

        /// <summary>
        /// Alpha is ignored; IsAlphaBlended reports false.
        /// </summary>
        public override void SetAlpha(float Alpha)
        {
        }
        #endregion

        #endregion
    }
}
