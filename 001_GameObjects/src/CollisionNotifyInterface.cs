/*
 * Declares a callback for when two game objects begin colliding, which receives their contact
 * information.
 */
using GameObjects.Entity;
using MadMan3DPhysics;
using Utilities;

namespace GameObjects
{
    public interface CollisionNotifyInterface
    {
        void OnCollisionBegin(GameObject GameObject_A, GameObject GameObject_B, ExtendableArray<ContactInfo> Info);
    }
}
