/*
 * Turns one game body into a screen-space image warp driven by three settings, Warp, Blend and
 * Brightness, which are pushed onto the body by Init. The body is always node 0 of the collection,
 * and every member reaches it through WarpObject. Clone and ReplaceWarpObject both rebuild or swap
 * that node and then apply the settings again. Saving writes the base collection data and then the
 * three floats.
 */
using GameObjects;
using GameObjects.Entity;
using Utilities;
using Base3DWrappers;
using MadMan3DPhysics;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using System.IO;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;

namespace GameObjectCollections.ImageWarp
{
    public class GameImageWarp : BaseCollection
    {
        public override CollectionTypes CollectionType
        {
            get { return CollectionTypes.ImageWarp; }
        }
        public float Warp=1;
        public float Blend=.2f;
        public float Brightness=1;
        /// <summary>
        /// Init runs here with the default values, because the fields cannot be set before the
        /// constructor body runs.
        /// </summary>
        public GameImageWarp(GameInstance GameInstance, GameBody WarpObject) : base(GameInstance)
        {
            AddObject(WarpObject);
            Init();
        }

        /// <summary>
        /// Reads node 0 through WarpObject, so the body must already be in the collection.
        /// </summary>
        public void Init()
        {
            WarpObject.SetAsImageWarp(Warp,Blend,Brightness);
        }
        public GameBody WarpObject { get { return (GameBody)CollectionNodes[0]; } }
        /// <summary>
        /// Makes a fresh body of the same type and name. The constructor first applies the default
        /// settings, so Init is called again once the copied values are in place.
        /// </summary>
        public GameImageWarp Clone()
        {
            var IW = new GameImageWarp(GameInstance, (GameBody)Create(GameInstance,WarpObject.ItemType,WarpObject.ItemName).AsRigidBody);
            IW.Warp = Warp;
            IW.Blend = Blend;
            IW.Brightness = Brightness;
            IW.Init();
            return IW;
        }
        /// <summary>
        /// The new body takes the old body's transform before the swap, while WarpObject still
        /// returns the old body. The old body is disposed only after it has left node 0.
        /// </summary>
        public void ReplaceWarpObject(GameBody GB)
        {
            GB.SetNonScaledTransform(WarpObject.NonScaledTransform);
            GameBody GBtemp = WarpObject;
            CollectionNodes[0] = GB;
            GBtemp.Dispose();
            WarpObject.SetAsImageWarp(Warp, Blend, Brightness);
        }

        /// <summary>
        /// Reads the three floats in the same order that Write puts them out.
        /// </summary>
        public GameImageWarp(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName) : base(GameInstance,breader,ItemName)
        {
            Warp=breader.ReadSingle();
            Blend=breader.ReadSingle();
            Brightness=breader.ReadSingle();
            Init();
        }
        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write(Warp);
            bwriter.Write(Blend);
            bwriter.Write(Brightness);
        }
    }
}
