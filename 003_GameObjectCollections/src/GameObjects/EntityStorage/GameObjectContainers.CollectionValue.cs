/*
 * Two ways to store a collection in a level file. The value container writes the collection's own
 * data after the shared header and a collection-type byte; on load it rebuilds the object from the
 * stream, and Create hands back that one loaded instance. The reference container stores only the
 * header and the type byte, and Create builds a fresh collection from its name and type, then
 * applies the stored rotation and translation. When constructed for saving, both take the name,
 * item type, translation, yaw-pitch-roll rotation and unique name from the collection.
 */
using System.IO;

namespace GameObjects.EntityStorage
{
    public class GameObjectContainer_CollectionValue : GameObjectContainer
    {
        public Entity.GameObject GameObject;
        public GameObjectCollections.CollectionTypes CollectionType;

        /// <summary>
        /// Parameterless constructor for the load path; the fields are filled by Load.
        /// </summary>
        internal GameObjectContainer_CollectionValue() { }

        public GameObjectContainer_CollectionValue(GameObjectCollections.BaseCollection GameObject)
        {
            this.GameObject = GameObject;
            this.ObjectName = GameObject.ItemName;
            // A null name is replaced with an empty string, so the saved header never carries a
            // null name.
            if (ObjectName.Name == null)
                ObjectName.Name = "";
            this.CollectionType = GameObject.CollectionType;
            this.ObjectType = GameObject.ItemType;

            // Only translation and yaw-pitch-roll rotation are kept from the transform.
            GameObject.NonScaledTransform.GetTranslation(this.Translation);
            Utilities.Rotation.DecomposeYawPitchRoll(GameObject.NonScaledTransform, this.Rotation);
            this.UniqueName = GameObject.UniqueName;

        }

        protected override ConatinerTypes ConatinerType
        {
            get { return ConatinerTypes.CollectionValue; }
        }

        public override Entity.GameObject Create(GameInstance GameInstance)
        {
            // Returns the same loaded instance on every call; no new object is made.
            return GameObject;
        }

        protected override void Load(GameInstance GameInstance, System.IO.BinaryReader breader)
        {
            Read(breader);

            // Read right after the header and before the collection data, matching the order in
            // Write.
            CollectionType = (GameObjectCollections.CollectionTypes)breader.ReadByte();

            GameObject = GameObjectCollections.BaseCollection.Create(GameInstance, breader, CollectionType, ObjectName);

            // Reset to identity before the stored rotation and translation are applied below.
            GameObject.SetNonScaledTransform(Base3DWrappers.MatrixClass.CreateFromIdentity());

            // Scratch matrices are borrowed from the shared queue and released at the end of Load.
            Base3DWrappers.MatrixClass tempM1 = Utilities.ThreadSafeResourceQueue.Instance.GetMatrix();
            Base3DWrappers.MatrixClass tempM2 = Utilities.ThreadSafeResourceQueue.Instance.GetMatrix();

            Utilities.Rotation.GetYawPitchRollMatrix(Rotation, tempM1);

            tempM2.SetAs_Translation(Translation);

            // Rotation and translation are combined into tempM2, which is then set as the
            // transform with false as the second argument.
            tempM2.SetAs_Multiply(tempM1, tempM2);
            ((GameObjects.Collection.GameObjectCollection)GameObject).SetNonScaledTransform(tempM2, false);

            Utilities.ThreadSafeResourceQueue.Instance.Release(tempM1);
            Utilities.ThreadSafeResourceQueue.Instance.Release(tempM2);

            GameObject.UniqueName = this.UniqueName;
        }

        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);

            // Stored as one byte, so only collection type values from 0 to 255 round-trip.
            bwriter.Write((byte)this.CollectionType);
            GameObject.Write(bwriter);
        }
    }

    public class GameObjectContainer_CollectionReference : GameObjectContainer
    {

        GameObjectCollections.CollectionTypes CollectionType;

        internal GameObjectContainer_CollectionReference() { }

        public GameObjectContainer_CollectionReference(GameObjectCollections.BaseCollection GameObject)
        {
            this.ObjectName = GameObject.ItemName;
            this.ObjectType = GameObject.ItemType;
            this.CollectionType = GameObject.CollectionType;

            GameObject.NonScaledTransform.GetTranslation(this.Translation);
            Utilities.Rotation.DecomposeYawPitchRoll(GameObject.NonScaledTransform, this.Rotation);
            this.UniqueName = GameObject.UniqueName;
        }

        protected override ConatinerTypes ConatinerType
        {
            get { return ConatinerTypes.CollectionReference; }
        }

        public override Entity.GameObject Create(GameInstance GameInstance)
        {

            // Each call creates a new collection from the name and type, so calling Create twice
            // gives two objects.
            Entity.GameObject gameObject = GameObjectCollections.BaseCollection.Create(GameInstance, ObjectName, CollectionType);

            // The transform starts from identity, then rotation is applied before translation.
            gameObject.SetNonScaledTransform(Base3DWrappers.MatrixClass.CreateFromIdentity());
            gameObject.RotateXYZ(Rotation);
            gameObject.Translate(Translation);

            gameObject.UniqueName = this.UniqueName;

            return gameObject;
        }

        protected override void Load(GameInstance GameInstance, System.IO.BinaryReader breader)
        {
            Read(breader);

            // Only the type byte follows the header; a reference has no collection data to read.
            CollectionType = (GameObjectCollections.CollectionTypes)breader.ReadByte();
        }

        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write((byte)CollectionType);
        }
    }
}
