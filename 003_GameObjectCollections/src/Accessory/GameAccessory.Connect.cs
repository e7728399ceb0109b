using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;

namespace GameObjectCollections.Accessory
{
    public partial class GameAccessory
    {
        /// <summary>
        /// Attaches node w to the body's connection sphere named ConnectionNames[w], placed by
        /// MeshOffsets[w].
        /// </summary>
        public void ConnectAccessory(GameAnimatedBody Body)
        {
            for (int w = 0; w < CollectionNodes.Length; w++)
            {
                CollectionNodes[w].Connect(Body.GetConnection(ConnectionNames[w]), MeshOffsets[w]);
            }
        }

        public void DisconnectAccessory()
        {
            for (int w = 0; w < CollectionNodes.Length; w++)
            {
                CollectionNodes[w].Disconnect();
            }
        }
    }
}
