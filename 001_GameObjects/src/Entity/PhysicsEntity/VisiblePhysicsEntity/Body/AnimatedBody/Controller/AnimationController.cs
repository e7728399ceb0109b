/*
 * Declares the forward and backward playback directions, and a parameterless delegate type for
 * animation timing callbacks.
 */
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Rendering;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller
{
    public enum AnimationDirections
    {
        forward,
        backward,
    }

    public delegate void AnimationTimeDelegateF();
}
