/*
 * Plain node for a frame tree linked by object references, carrying a transform, a frame name and
 * a mesh name.
 */
using Base3DWrappers; 

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Rendering
{
    public class FrameInfo
    {
        public FrameInfo parent = null;
        public FrameInfo sibling = null;
        public FrameInfo first_child = null;

        public MatrixClass transform;
        public string name;
        public string mesh_name;
    }
}
