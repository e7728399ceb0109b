/*
 * Stores a joint from this complex item to another body in the same complex collection, by index.
 * It keeps a local anchor point on each body and a joint type. The index is kept in step when
 * items are removed. The streamed form appends these fields after the base item data.
 */
using System;
using MadMan3D.Definitions.MadMesh;
using Utilities;

using MadMan3DPhysics;

using Base3DWrappers;

using GameObjectCollections;
using GameObjects;
using GameObjectCollections.InteractiveObjects;

using System.IO;

namespace GameObjectCollections.InteractiveObjects
{
    public class Jointed : ComplexItem
    { 
        public JointTypes JointType;

        /// <summary>
        /// Index of the other jointed body; -1 means there is none.
        /// </summary>
        public int JointOtherBodyIndex = -1;
        public Vector3Class JointLocalPos = Vector3Class.Create();
        public Vector3Class JointLocalPosOtherBody = Vector3Class.Create();

        public override void Deactivate()
        {
            base.Deactivate();
        }

        public override ComplexTypes ComplexType { get { return ComplexTypes.Jointed; } }

        /// <summary>
        /// Keeps the stored index pointing at the same body after a removal. Example: with index 5,
        /// removing item 3 gives 4, removing item 5 clears it to -1, and removing item 7 leaves it
        /// at 5.
        /// </summary>
        public override void ItemRemoved(int RemIndex)
        {
            base.ItemRemoved(RemIndex);
            if (JointOtherBodyIndex == RemIndex)
                JointOtherBodyIndex = -1;
            if (JointOtherBodyIndex > RemIndex)
                JointOtherBodyIndex--;
        }

        public Jointed(GameInstance GameInstance, ComplexCollection ComplexCollection, int Index)
            : base(GameInstance, ComplexCollection, Index)
        { 
        }

        public Jointed(GameInstance GameInstance, ComplexCollection ComplexCollection, int Index, BinaryReader breader)
            : base(GameInstance, ComplexCollection, Index, breader)
        {
            JointOtherBodyIndex = -1;
            JointLocalPos = Vector3Class.Create();
            JointLocalPosOtherBody = Vector3Class.Create();
            
            JointOtherBodyIndex = breader.ReadInt32();

            SerialUtilities.ReadVector3(breader, JointLocalPos);
            SerialUtilities.ReadVector3(breader, JointLocalPosOtherBody);

            // The joint type is stored as a single byte, matching Write.
            JointType = (JointTypes) breader.ReadByte();

            // Reset runs only after all the joint fields have been read.
            Reset();
        }

        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);

            bwriter.Write(JointOtherBodyIndex);

            SerialUtilities.Write(bwriter, JointLocalPos);
            SerialUtilities.Write(bwriter, JointLocalPosOtherBody);

            bwriter.Write((byte) this.JointType);
        }
    }
}
