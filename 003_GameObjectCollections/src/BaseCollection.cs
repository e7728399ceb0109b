/*
 * Builds concrete collection objects from stored content. The name-based Create finds the item's
 * file under the base collection item type and opens it through the game instance's binary content
 * loader. It then hands the reader to the reader-based Create and closes the reader once
 * construction has finished with it. The reader-based Create maps each listed CollectionTypes
 * value to one concrete subclass, and each subclass constructor receives the reader positioned at
 * the item's data.
 */
using System;
using GameObjects;
using MadMan3D.Definitions;
using System.IO;
using GameObjects.EntityStorage;
using Base3DWrappers;
using GameObjects.Collection;

namespace GameObjectCollections
{
    public abstract class BaseCollection : GameObjectCollection
    {
        #region Constructors

        public BaseCollection(GameInstance GameInstance)
            : base(GameInstance)
        {
        }

        public BaseCollection(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
        }

        #endregion // Constructors

        #region Static

        /// <summary>
        /// Uses the enum member's name as the sub path, so CollectionTypes.Gun gives "Gun";
        /// renaming an enum member changes the path it maps to.
        /// </summary>
        public static string GetCollectionSubPath(CollectionTypes CollectionType)
        {
            return (CollectionType).ToString();
        }

        /// <summary>
        /// Opens and closes its own reader; the overload below leaves the reader open, and the
        /// caller owns it.
        /// </summary>
        public static BaseCollection Create(GameInstance GameInstance, EntityNameStruct ItemName, CollectionTypes CollectionType)
        {
            // The file name is looked up with GameItemTypes.BaseCollection whatever the collection
            // type is; CollectionType only decides which class is built below.
            string ContentFileName = GameFileUtilities.GetItemFileName(ItemName, GameItemTypes.BaseCollection, GameInstance);

            BinaryReader breader = GameInstance.BinaryContentLoader.LoadContent(ContentFileName);
            BaseCollection GO = BaseCollection.Create(GameInstance, breader, CollectionType, ItemName);
            // Closed only after Create returns, because the constructor chain reads the item's
            // data from this reader.
            breader.Close();

            return GO;
        }

        public static BaseCollection Create(GameInstance GameInstance, BinaryReader breader, CollectionTypes CollectionType, EntityNameStruct ItemName)
        {
            // Any CollectionTypes value not listed here throws, so a new collection class needs
            // its own case before it can be loaded by type.
            switch (CollectionType)
            {
                case CollectionTypes.Accessory:
                    return new Accessory.GameAccessory(GameInstance, breader, ItemName);
                case CollectionTypes.Character:
                    return new CharacterController.GameCharacter(GameInstance, breader, ItemName);
                case CollectionTypes.ProjectileAttack:
                    return new Attacks.Projectile.ProjectileAttack(GameInstance, breader, ItemName);
                case CollectionTypes.MeleeAttack:
                    return new Attacks.Melee.MeleeAttack(GameInstance, breader, ItemName);
                case CollectionTypes.Gun:
                    return new Gun.GunAttack(GameInstance, breader, ItemName);
                case CollectionTypes.BombAttack:
                    return new Attacks.Bomb.BombAttack(GameInstance, breader, ItemName);
                case CollectionTypes.DestructablePhysicsObject:
                    return new InteractiveObjects.DestructablePhysicsObject(GameInstance, breader, ItemName);
                case CollectionTypes.ComplexCollection:
                    return new InteractiveObjects.ComplexCollection(GameInstance, breader, ItemName);
                case CollectionTypes.InteractiveVolume:
                    return new InteractiveObjects.InteractiveVolume(GameInstance, breader, ItemName);
                case CollectionTypes.ImageWarp:
                    return new ImageWarp.GameImageWarp(GameInstance, breader, ItemName);
                case CollectionTypes.Menu:
                    return new Menu.GameMenu(GameInstance, breader, ItemName);
                case CollectionTypes.EnemyWrapper:
                    return new EnemyWrapper(GameInstance, breader, ItemName);
                case CollectionTypes.DeathVolume:
                    return new DeathVolume.GameDeathVolume(GameInstance, breader, ItemName);
                case CollectionTypes.LevelCamera:
                    return new Level.LevelCamera(GameInstance, breader, ItemName);
                case CollectionTypes.LevelMusic:
                    return new Level.LevelMusic(GameInstance, breader, ItemName);
                case CollectionTypes.MovingPlatform:
                    return new MovingPlatform.GameMovingPlatform(GameInstance, breader, ItemName);
                case CollectionTypes.PowerUp:
                    return new PowerUp.GamePowerUp(GameInstance, breader, ItemName);
                default:
                    throw new Exception("Can't directly create item of type " + CollectionType);
            }

        }

        #endregion // Static

        /// <summary>
        /// Implemented by each concrete subclass to report which CollectionTypes value it belongs
        /// to.
        /// </summary>
        public abstract CollectionTypes CollectionType { get; }
    }
}
