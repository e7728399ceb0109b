/*
 * Stores a game object as a name, type, translation, yaw-pitch-roll rotation and unique name, and
 * rebuilds a new object from those values. The public constructor captures them from a live
 * object. Create builds a fresh object, resets its transform to identity, rotates it, translates
 * it and gives it back its unique name. Loading goes through Read, and writing goes through the
 * base class.
 */
using GameObjects.Entity;
using GameObjects;

namespace GameObjects.EntityStorage
{
    public class GameObjectContainer_Reference : GameObjects.EntityStorage.GameObjectContainer
    {
        /// <summary>
        /// Leaves the fields empty for Load to fill from a stream.
        /// </summary>
        internal GameObjectContainer_Reference()
        {

        }
        public GameObjectContainer_Reference(GameObject GameObject)
        {
            ObjectName = GameObject.ItemName;
            ObjectType = GameObject.ItemType;

            GameObject.NonScaledTransform.GetTranslation(Translation);
            Utilities.Rotation.DecomposeYawPitchRoll(GameObject.NonScaledTransform, Rotation);

            UniqueName = GameObject.UniqueName;
        }

        protected override ConatinerTypes ConatinerType
        {
            get { return ConatinerTypes.Reference; }
        }
        public override GameObject Create(GameObjects.GameInstance GameInstance)
        {
            GameObject go = GameObject.Create(GameInstance, ObjectType, ObjectName);
            // The identity reset makes the rotation and then the translation apply to a clean
            // transform, in that order.
            go.SetNonScaledTransform(Base3DWrappers.MatrixClass.CreateFromIdentity());
            
            go.RotateXYZ(Rotation);
            go.Translate(Translation);
            go.UniqueName = UniqueName;

            return go;
        }
        /// <summary>
        /// Only the stream is used; the game instance is ignored.
        /// </summary>
        protected override void Load(GameObjects.GameInstance GameInstance, System.IO.BinaryReader breader)
        {
            Read(breader);
        }
        public override void Write(System.IO.BinaryWriter bwriter)
        {
            base.Write(bwriter);
        }
    }
}
