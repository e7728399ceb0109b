/*
 * Holds one frame of an animated body's hierarchy: its links to parent, sibling and first child as
 * indices into the frame array, its combined transformation, and, for frames that carry meshes, a
 * set of bone matrices. The BinaryReader constructor and Write use the same field order, so the
 * two must change together. Bone matrices pass from the writer to the renderer through three
 * arrays: the writer fills BoneMatrices and publishes it with BoneMatricesUpdate, and the renderer
 * takes the newest published set with GetRenderBoneMatrices. SetUpLockedBoneUpdate must run once
 * after BoneMatrices exists to turn this handoff on; until then both sides share one array.
 */
using System;
using System.IO;
using MadMan3D.Definitions;

using Base3DWrappers;
using Utilities;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Rendering
{
    public class BotFrame
    {
        #region Variables

        /// <summary>
        /// Length of BoneMatrices and of the two extra buffers made by SetUpLockedBoneUpdate; the
        /// count is serialized, the matrices are not.
        /// </summary>
        public int boneCount;
        public MatrixClass[] offsetMatrices;
        public int[] frameMatrixIndices;
        internal string name = null;
        public int index;

        #region attachments

        /// <summary>
        /// Values index the shader array in NeoBotRender; a null or empty array means the frame
        /// draws nothing and gets no bone matrices.
        /// </summary>
        public int[] meshIndices = null;
        public MatrixClass[] BoneMatrices = null;
        /// <summary>
        /// Handoff buffer between BoneMatrices, which the writer fills, and RenderBoneMatrices,
        /// which the renderer reads; it stays null until SetUpLockedBoneUpdate runs, and the bone
        /// methods test it for that.
        /// </summary>
        private MatrixClass[] TempBoneMatrices = null;
        private readonly object BoneMatricesLock = new object();
        private MatrixClass[] RenderBoneMatrices = null;
        private bool BoneMatrixUpdate = false;

        #endregion

        private MatrixClass combinedTransformationMatrix = MatrixClass.CreateFromIdentity();
        public int connectionIndex = -1;
        public int damageIndex = -1;
        public int collisionIndex = -1;

        #endregion

        #region properties

        public bool IsNamedBone = false;
        /// <summary>
        /// Parent, Sibling and FirstChild index the frame array, with -1 for none; DrawBones and
        /// NeoAnimation.CalculateRelative walk the tree through them.
        /// </summary>
        public int Parent = -1;
        public int Sibling = -1;
        public int FirstChild = -1;

        #endregion

        #region constructors

        public BotFrame(string name, int index)
        {
            this.index = index;
            this.name = name;
        }

        public BotFrame(System.IO.BinaryReader breader)
        {
            this.Sibling = breader.ReadInt32();
            this.FirstChild = breader.ReadInt32();
            this.Parent = breader.ReadInt32();

            this.index = breader.ReadInt32();

            this.boneCount = breader.ReadInt32();

            bool hasName = breader.ReadBoolean();
            if(hasName)
            {
                this.name = breader.ReadString();
            }

            this.frameMatrixIndices = SerialUtilities.ReadIntArray(breader);
            // A count of 0 leaves offsetMatrices null, matching Write, which writes 0 for a null
            // array.
            int offestCount = breader.ReadInt32();
            if(offestCount > 0)
            {
                this.offsetMatrices = new MatrixClass[offestCount];
                for(int count = 0; count < offestCount; count ++)
                {
                    offsetMatrices[count] = SerialUtilities.ReadMatrix(breader);
                }
            }

            this.meshIndices = SerialUtilities.ReadIntArray(breader);

            this.connectionIndex = breader.ReadInt32();
            this.damageIndex = breader.ReadInt32();
            this.collisionIndex = breader.ReadInt32();
            
            // Only mesh-carrying frames get bone matrices, boneCount of them, so BoneMatrices
            // stays null on every other frame.
            if(this.meshIndices != null && this.meshIndices.Length > 0)
            {
                this.BoneMatrices = new MatrixClass[boneCount];
                for(int count = 0; count < BoneMatrices.Length; count ++)
                {
                    BoneMatrices[count] = MatrixClass.Create();
                }
            }
        }

        #endregion

        #region member functions

        public void Write(BinaryWriter bwriter)
        {
            bwriter.Write(this.Sibling);
            bwriter.Write(this.FirstChild);
            bwriter.Write(this.Parent);

            bwriter.Write(this.index);

            bwriter.Write(this.boneCount);

            // A leading flag marks whether a name follows, so a null name reads back as null.
            if(this.name == null)
            {
                bwriter.Write(false);
            }
            else
            {
                bwriter.Write(true);
                bwriter.Write(this.name);
            }

            SerialUtilities.Write(bwriter, this.frameMatrixIndices);
            if(this.offsetMatrices == null)
            {
                bwriter.Write(0);
            }
            else
            {
                bwriter.Write(this.offsetMatrices.Length);
                foreach(MatrixClass temp in this.offsetMatrices)
                {
                    SerialUtilities.Write(bwriter, temp);
                }
            }

            SerialUtilities.Write(bwriter, this.meshIndices);

            bwriter.Write(this.connectionIndex);
            bwriter.Write(this.damageIndex);
            bwriter.Write(this.collisionIndex);
        }

        #endregion

        #region properties

        public MatrixClass CombinedTransformationMatrix
        {
            get
            {
                return combinedTransformationMatrix;
            }
        }

        #endregion

        #region rendering bone matrices

        public void SetCombinedTransformationMatrix(MatrixClass Value)
        {
            // An invalid matrix is rejected by exception before anything changes; the field object
            // is never replaced, so the instance returned by CombinedTransformationMatrix takes
            // each new value.
            if (!Value.IsValid())
            {
                throw new Exception("ani logic exception a8w9");
            }
            combinedTransformationMatrix.SetValue(Value);
        }

        #endregion

        #region disposing

        public void Dispose(RenderControllerInterface RenderController)
        {
        }

        #endregion

        #region bone matrices updating

        public void SetUpLockedBoneUpdate()
        {
            // Same condition as the reader constructor, so BoneMatrices exists whenever the two
            // buffers are built from its entries.
            if (this.meshIndices != null && this.meshIndices.Length > 0)
            {
                TempBoneMatrices = new MatrixClass[boneCount];
                RenderBoneMatrices = new MatrixClass[boneCount];
                for (int count = 0; count < BoneMatrices.Length; count++)
                {
                    TempBoneMatrices[count] = MatrixClass.Create(BoneMatrices[count]);
                    RenderBoneMatrices[count] = MatrixClass.Create(BoneMatrices[count]);
                }
            }
        }

        public void BoneMatricesUpdate()
        {
            if (TempBoneMatrices != null)
            {
                MatrixClass[] Swap;
                // Both methods take the same lock object, which is never swapped.
                lock (BoneMatricesLock)
                {
                    // The finished set becomes the handoff buffer and the old handoff buffer
                    // becomes the next one to write. With A writing, B handing off and C
                    // rendering, the writer now holds B and A waits; a second publish before any
                    // read swaps them again, so the handoff always holds the newest set.
                    Swap = BoneMatrices;
                    BoneMatrices = TempBoneMatrices;
                    TempBoneMatrices = Swap;

                    BoneMatrixUpdate = true;
                }
            }
        }

        public MatrixClass[] GetRenderBoneMatrices()
        {
            if (TempBoneMatrices == null)
            {
                return BoneMatrices;
            }
            else
            {
                MatrixClass[] Swap;
                lock (BoneMatricesLock)
                {
                    // The set is taken only when the flag is up, so repeated reads without a new
                    // publish return the same array. Continuing the example, the renderer gets A
                    // and C becomes the handoff buffer, so no array is held by both sides.
                    if (BoneMatrixUpdate)
                    {
                        Swap = RenderBoneMatrices;
                        RenderBoneMatrices = TempBoneMatrices;
                        TempBoneMatrices = Swap;

                        BoneMatrixUpdate = false;
                    }
                }
            }

            return RenderBoneMatrices;
        }

        #endregion
    }
}
