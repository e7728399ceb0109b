/*
 * Wraps a scene object for saving and loading. Every container writes a common header of container
 * kind, name, unique name, item type, translation and rotation, and each subclass decides what
 * follows. GetDefaultContainer picks the subclass from the item type and, for collections, from
 * the collection type, throwing for anything not listed. LoadContainer reads the kind byte, builds
 * an empty container of that kind and lets its Load read the rest, so each subclass's Write and
 * Load must keep the same order. GameObjectContainer_Value keeps the object itself and writes its
 * data after the header.
 */
using System;
using GameObjects.Entity;

namespace GameObjects.EntityStorage
{
    /// <summary>
    /// Base for the container kinds; Create gives back the scene object the container stands for.
    /// </summary>
    public abstract class GameObjectContainer
    {
        public EntityNameStruct ObjectName;
        public GameItemTypes ObjectType;

        public Base3DWrappers.Vector3Class Translation = Base3DWrappers.Vector3Class.Create();
        public Base3DWrappers.Vector3Class Rotation = Base3DWrappers.Vector3Class.Create();
        public string UniqueName;

        public abstract GameObjects.Entity.GameObject Create(GameInstance GameInstance);
        /// <summary>
        /// Written as the first byte by Write, and the value LoadContainer switches on.
        /// </summary>
        protected abstract ConatinerTypes ConatinerType { get; }

        protected GameObjectContainer() 
        {
        }

        /// <summary>
        /// Characters, extra objects and scenes get reference containers, and the other listed item
        /// types get value containers. EnemyWrapper is among the collection types given a
        /// CollectionValue container.
        /// </summary>
        public static GameObjectContainer GetDefaultContainer(GameObjects.Entity.GameObject GameObject)
        {
            switch (GameObject.ItemType)
            {
                case GameItemTypes.Character:
                case GameItemTypes.ExtraObject:
                case GameItemTypes.Scene:
                    return new GameObjectContainer_Reference(GameObject);

                case GameItemTypes.Accessory:
                case GameItemTypes.Weapon:
                case GameItemTypes.Physics:
                case GameItemTypes.Misc:
                case GameItemTypes.InteractiveObject:
                case GameItemTypes.RigidBody:
                case GameItemTypes.AnimatedBody:
                case GameItemTypes.ParticleMachine:
                case GameItemTypes.PhysicsVolume:
                case GameItemTypes.Light:
                    return new GameObjectContainer_Value(GameObject);

                case GameItemTypes.Collection:
                    // The cast to BaseCollection relies on the item type being Collection.
                    switch (((GameObjectCollections.BaseCollection)GameObject).CollectionType)
                    {
                        case GameObjectCollections.CollectionTypes.Accessory:
                        case GameObjectCollections.CollectionTypes.Level:
                        case GameObjectCollections.CollectionTypes.Character:
                        case GameObjectCollections.CollectionTypes.Gun:
                        case GameObjectCollections.CollectionTypes.ProjectileAttack:
                        case GameObjectCollections.CollectionTypes.BombAttack:
                        case GameObjectCollections.CollectionTypes.Turret:
                        case GameObjectCollections.CollectionTypes.Zombie:
                        case GameObjectCollections.CollectionTypes.MeleeAttack:
                        case GameObjectCollections.CollectionTypes.BotBoss:
                        case GameObjectCollections.CollectionTypes.PowerUp:
                        case GameObjectCollections.CollectionTypes.DestructablePhysicsObject:

                            return new GameObjectContainer_CollectionReference((GameObjectCollections.BaseCollection)GameObject);

                        case GameObjectCollections.CollectionTypes.CutScene:
                        case GameObjectCollections.CollectionTypes.LevelPath:
                        case GameObjectCollections.CollectionTypes.EnemyWrapper:
                        case GameObjectCollections.CollectionTypes.LevelCamera:
                        case GameObjectCollections.CollectionTypes.MovingPlatform:
                        case GameObjectCollections.CollectionTypes.MasterMind:
                        case GameObjectCollections.CollectionTypes.LevelMusic:
                        case GameObjectCollections.CollectionTypes.BossZombie:
                        case GameObjectCollections.CollectionTypes.DeathVolume:
                        case GameObjectCollections.CollectionTypes.ComplexCollection:
                        case GameObjectCollections.CollectionTypes.InteractiveVolume:
                        case GameObjectCollections.CollectionTypes.ImageWarp:
                            return new GameObjectContainer_CollectionValue((GameObjectCollections.BaseCollection)GameObject);

                        default:
                            throw new NotImplementedException("Cannot Save Collection Type : " + ((GameObjectCollections.BaseCollection)GameObject).CollectionType.ToString());
                    }

                default:
                    throw new Exception("No default for " + GameObject.ItemType);
            }
        }

        /// <summary>
        /// The parameterless constructors are used here because Load fills in every field; an
        /// unknown kind byte throws.
        /// </summary>
        public static GameObjectContainer LoadContainer(GameInstance GameInstance, System.IO.BinaryReader breader)
        {
            ConatinerTypes Type = (ConatinerTypes)breader.ReadByte();
            GameObjectContainer NewContainer;

            switch (Type)
            {
                case ConatinerTypes.Value:
                    NewContainer = new GameObjectContainer_Value(); break;

                case ConatinerTypes.Reference:
                    NewContainer = new GameObjectContainer_Reference();
                    break;

                case ConatinerTypes.CollectionReference:
                    NewContainer = new GameObjectContainer_CollectionReference();
                    break;

                case ConatinerTypes.CollectionValue:
                    NewContainer = new GameObjectContainer_CollectionValue();
                    break;

                default:
                    throw new Exception();
            }

            NewContainer.Load(GameInstance, breader);
            return NewContainer;
        }

        /// <summary>
        /// Reads the header after the kind byte, which LoadContainer has already consumed, in the
        /// order Write uses.
        /// </summary>
        protected void Read(System.IO.BinaryReader breader)
        {
            ObjectName = new EntityNameStruct(breader);
            UniqueName = breader.ReadString();
            ObjectType = (GameItemTypes)breader.ReadByte();
            Utilities.SerialUtilities.ReadVector3(breader, Translation);
            Utilities.SerialUtilities.ReadVector3(breader, Rotation);
        }

        protected abstract void Load(GameInstance GameInstance, System.IO.BinaryReader breader);

        public virtual void Write(System.IO.BinaryWriter bwriter)
        {
            bwriter.Write((byte)ConatinerType);
            ObjectName.Write(bwriter);

            // A null UniqueName becomes an empty string, in the field as well, because
            // BinaryWriter cannot write a null string; it reads back as empty.
            if (UniqueName == null)
            {
                UniqueName = "";
            }
            bwriter.Write(UniqueName);
            bwriter.Write((byte)ObjectType);
            Utilities.SerialUtilities.Write(bwriter, Translation);
            Utilities.SerialUtilities.Write(bwriter, Rotation);
        }

        public static void Recycle(GameObjectContainer Container)
        {
        }
    }

    /// <summary>
    /// Holds the scene object directly and writes its data inline after the header.
    /// </summary>
    public class GameObjectContainer_Value : GameObjectContainer
    {
        public GameObjects.Entity.GameObject GameObject;

        internal GameObjectContainer_Value() { }
        /// <summary>
        /// Copies name, type, translation, yaw/pitch/roll rotation and unique name from the object.
        /// A null name becomes empty so the header can be written.
        /// </summary>
        public GameObjectContainer_Value(GameObjects.Entity.GameObject GameObject)
        {            
            this.GameObject = GameObject;
            ObjectName = GameObject.ItemName;

            if (ObjectName.Name == null)
            {
                ObjectName.Name = "";
            }

            ObjectType = GameObject.ItemType;
            GameObject.NonScaledTransform.GetTranslation(this.Translation);
            Utilities.Rotation.DecomposeYawPitchRoll(GameObject.NonScaledTransform, Rotation);

            UniqueName = GameObject.UniqueName;
        }

        protected override ConatinerTypes ConatinerType
        {
            get { return ConatinerTypes.Value; }
        }

        /// <summary>
        /// Returns the same stored instance on every call.
        /// </summary>
        public override GameObjects.Entity.GameObject Create(GameInstance GameInstance)
        {
            return GameObject;
        }

        /// <summary>
        /// The object's own data follows the header in the stream. Its transform is then rebuilt
        /// from identity by applying the saved rotation and then the saved translation.
        /// </summary>
        protected override void Load(GameInstance GameInstance, System.IO.BinaryReader breader)
        {
            Read(breader);

            GameObject = GameObject.Create(GameInstance, ObjectType, breader, ObjectName);
            GameObject.SetNonScaledTransform(Base3DWrappers.MatrixClass.CreateFromIdentity());
            GameObject.RotateXYZ(Rotation);
            GameObject.Translate(Translation);

            GameObject.UniqueName = UniqueName;        
        }

        /// <summary>
        /// Writes the header first, then the object's own data, matching Load.
        /// </summary>
        public override void Write(System.IO.BinaryWriter bwriter)
        {
            base.Write(bwriter);
            GameObject.Write(bwriter);
        }
    }

}
