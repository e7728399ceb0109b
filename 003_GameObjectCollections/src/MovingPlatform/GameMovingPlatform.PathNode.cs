using Base3DWrappers;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;
using MadMan3DPhysics;
using MadMan3DPhysics.Primitives;

namespace GameObjectCollections.MovingPlatform
{
    public partial class GameMovingPlatform
    {
        /// <summary>
        /// Appends a path node at the platform's position: a massless volume that only carries a
        /// transform.
        /// </summary>
        public void AddPathNode()
        {
            Body NodeBody = new Body(GameInstance.PhysicsWorld, null, new Sphere_Geometry(MatrixClass.CreateFromIdentity(), Vector3Class.Create(), 0.5f), 0f);
            NodeBody.EmptyOverride = true;
            GameEmptyPhysicsVolume Node = new GameEmptyPhysicsVolume(GameInstance, NodeBody);
            NodeBody.ParentObject = Node;
            Node.SetPosition(Platform.Position);
            AddObject(Node);
            GetNodes(Nodes);
        }
    }
}
