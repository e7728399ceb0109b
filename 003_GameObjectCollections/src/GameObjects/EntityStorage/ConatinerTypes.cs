/*
 * Names four storage kinds: value, reference, and their collection forms.
 */
namespace GameObjects.EntityStorage
{
    public enum ConatinerTypes
    {
        Value, Reference, CollectionReference, CollectionValue
    }
}
