/*
 * Keeps an accessory collection that pairs each of its collection nodes with a connection name and
 * a mesh offset matrix, plus optional texture, icon and info texture names. The streaming
 * constructor reads what Write emits after the base collection data: one name and one matrix per
 * node, then three flag-prefixed strings. An accessory that still has a parent disconnects itself
 * before the base dispose runs.
 */
using System.IO;

using Base3DWrappers;
using MadMan3D.Definitions.MadShaders;
using MadMan3D.Definitions.MadMesh;

using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody;

using Utilities;

namespace GameObjectCollections.Accessory
{
    public partial class GameAccessory : BaseCollection
    {
        /// <summary>
        /// Parallel to CollectionNodes: entry w is the connection name used by node w. Write
        /// indexes both arrays by CollectionNodes.Length, so they must be at least that long.
        /// </summary>
        public string[] ConnectionNames = new string[] { };
        public MatrixClass[] MeshOffsets = new MatrixClass[] { };

        public GameAccessory(GameInstance GameInstance)
            : base(GameInstance)
        {
        }

        public override CollectionTypes CollectionType { get { return CollectionTypes.Accessory; } }

        public string Texture;
        public string IconTexture;
        public string InfoTexture;

        /// <summary>
        /// Disconnecting before the base dispose lets the accessory detach from its parent while
        /// its nodes still exist.
        /// </summary>
        public override void Dispose()
        {
            if (ParentObject != null)
                DisconnectAccessory();
            base.Dispose();
        }
      
        #region - File IO -

        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);

            // Writes each node's connection name followed by its offset matrix. The reading
            // constructor consumes them in the same interleaved order.
            for (int w = 0; w < CollectionNodes.Length; w++)
            {
                bwriter.Write(ConnectionNames[w]);
                SerialUtilities.Write(bwriter, MeshOffsets[w]);
            }

            // Each texture is written as a boolean presence flag, followed by the string only when
            // it is present. An absent texture reads back as null.
            if (Texture == null)
                bwriter.Write(false);
            else
            {
                bwriter.Write(true);
                bwriter.Write( Texture);
            }

            if (string.IsNullOrEmpty(IconTexture))
                bwriter.Write(false);
            else
            {
                bwriter.Write(true);
                bwriter.Write(IconTexture);
            }
            
            if (string.IsNullOrEmpty(InfoTexture))
                bwriter.Write(false);
            else
            {
                bwriter.Write(true);
                bwriter.Write(InfoTexture);
            }
        }

        public GameAccessory(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            // Both arrays are sized from the node count that the base constructor has just read,
            // so they match CollectionNodes.
            MeshOffsets = new MatrixClass[CollectionNodes.Length];
            ConnectionNames = new string[CollectionNodes.Length];

            for (int w = 0; w < CollectionNodes.Length; w++)
            {
                ConnectionNames[w] = breader.ReadString();

                MeshOffsets[w] = SerialUtilities.ReadMatrix(breader);
            }

            if (breader.ReadBoolean())
                Texture = breader.ReadString();

            if (breader.ReadBoolean())
                IconTexture = breader.ReadString();

            if (breader.ReadBoolean())
                InfoTexture = breader.ReadString();
        }

        #endregion


        /// <summary>
        /// Recolors only nodes whose type is StaticMesh, which are cast to GameRigidBody. Every
        /// other node type is skipped.
        /// </summary>
        internal void MaterialHack(int Red, int Green, int Blue, float Emissive)
        {
            for (int w = 0; w < CollectionNodes.Length; w++)
            {
                if (CollectionNodes[w].ItemType == GameItemTypes.StaticMesh)
                    ((GameRigidBody)CollectionNodes[w]).MaterialHack(Red, Green, Blue, Emissive);
            }
        }
    }
}
