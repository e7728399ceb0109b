/*
 * Holds one animation clip as a track per frame index, stored either as NeoBone objects or, when
 * read with LoadAsCompressed, as CompressedBone objects; every lookup checks the same flag to pick
 * the array. The uncompressed and compressed formats share a header of name, duration and slot
 * count followed by a presence flag per slot, and differ only in the bone data. GetBoneTransform
 * samples one track at a looped time. CalculateRelative rewrites uncompressed keyframes so each is
 * relative to its nearest animated ancestor in the frame tree, and needs Bones to be filled.
 */
#region Using

using System.IO;
using Base3DWrappers;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Rendering;

#endregion

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure
{
    public class NeoAnimation
    {
        #region Variables

        /// <summary>
        /// Filled by Read in compressed mode and also by SaveAsCompressed.
        /// </summary>
        CompressedBone[] CompressedBones;
        bool LoadAsCompressed = false;

        public string Name;

        public NeoBone[] Bones;
        public float Duration;

        private Vector3Class parentV = null;
        private QuaternionClass parentQ = null;

        #endregion

        #region constructors

        public NeoAnimation(string name, NeoBone[] Bones, int boneCount)
        {
            Name = name;

            // Slots are indexed by each bone's own Index, so input order doesn't matter; bones
            // that are null or have no keyframes leave their slot null, and an Index at or beyond
            // boneCount throws.
            this.Bones = new NeoBone[boneCount];

            foreach (NeoBone temp in Bones)
            {
                if (temp != null && temp.KeyFrames.Count != 0)
                {
                    this.Bones[temp.Index] = temp;
                }
            }

            // Duration becomes the longest track duration, or 0 when no track remains.
            DetermineDuration();
        }

        public NeoAnimation(BinaryReader breader, bool LoadAsCompressed)
        {
            Read(breader, LoadAsCompressed);
        }

        #endregion

        #region read / write

        private void Read(BinaryReader breader, bool LoadAsCompressed)
        {
            this.LoadAsCompressed = LoadAsCompressed;

            bool tempBool;

            Name = breader.ReadString();
            Duration = breader.ReadSingle();

            int size = breader.ReadInt32();

            // The flag decides which array is filled; the other stays null, so lookups must run in
            // the same mode.
            if (LoadAsCompressed)
            {
                CompressedBones = new CompressedBone[size];

                for (int count = 0; count < size; count++)
                {
                    tempBool = breader.ReadBoolean();
                    if (tempBool)
                    {
                        CompressedBones[count] = new CompressedBone(breader);
                    }
                }
            }
            else
            {
                Bones = new NeoBone[size];

                for (int count = 0; count < size; count++)
                {
                    tempBool = breader.ReadBoolean();
                    if (tempBool)
                    {
                        Bones[count] = new NeoBone(breader);
                    }
                }
            }
        }

        public void Write(BinaryWriter bwriter)
        {
            bwriter.Write(Name);
            bwriter.Write(Duration);

            bwriter.Write(Bones.Length);

            foreach (NeoBone temp in Bones)
            {
                if (temp == null)
                {
                    bwriter.Write(false);
                }
                else
                {
                    bwriter.Write(true);
                    temp.Write(bwriter);
                }
            }
        }

        public void SaveAsCompressed(BinaryWriter bwriter, bool SwitchEndian)
        {
            bwriter.Write(Name);
            bwriter.Write(Duration);

            bwriter.Write(Bones.Length);

            // Each present bone is converted before it is written, and the converted array is kept
            // on this instance as well.
            CompressedBones = new CompressedBone[Bones.Length];
            for (int count = 0; count < Bones.Length; count++)
            {
                if (Bones[count] == null)
                {
                    bwriter.Write(false);
                }
                else
                {
                    bwriter.Write(true);
                    CompressedBones[count] = NeoBone.CreateCompressedKeyFrameArray(Bones[count]);
                    CompressedBones[count].Write(bwriter, SwitchEndian);
                }
            }
        }

        #endregion

        #region disposing

        public void Dispose()
        {
            CompressedBones = null;
            Bones = null;
        }

        #endregion

        #region logic

        public bool IsValid()
        {
            // Only an empty Bones array counts as invalid; an array whose slots are all null still
            // passes.
            if (Bones.Length == 0)
                return false;

            return true;
        }

        void DetermineDuration()
        {
            Duration = 0;
            foreach (NeoBone temp in Bones)
            {
                if (temp != null && Duration < temp.Duration)
                {
                    Duration = temp.Duration;
                }
            }
        }

        public void UpdateBoneWeights(float[] boneWeights)
        {
            // Weights line up with Bones by slot: a negative weight must mark a null slot and a
            // non-negative one a present bone. For example {0.5, -1} is accepted only when slot 0
            // holds a bone and slot 1 is null; a mismatch throws mid-loop, leaving earlier slots
            // already updated.
            if (boneWeights.Length != Bones.Length)
            {
                throw new System.Exception("BotSerialize 19 : bone counts don't match");
            }

            for (int count = 0; count < Bones.Length; count++)
            {
                if ((boneWeights[count] < 0 && Bones[count] != null) || (boneWeights[count] >= 0 && Bones[count] == null))
                {
                    throw new System.Exception("BotSerialize 20 : bone info doesn't line up");
                }

                if (Bones[count] != null)
                {
                    Bones[count].Weight = boneWeights[count];
                }
            }
        }

        internal void ClipTo1Frame()
        {
            foreach (NeoBone bone in Bones)
            {
                if (bone != null)
                {
                    bone.ClipTo1Frame();
                }
            }
        }

        public void GetBoneTransform(int boneIndex, float time, QuaternionClass ResultRot, Vector3Class ResultTransl)
        {
            // Time past Duration wraps by whole durations and negative time clamps to 0. With
            // Duration 2, time 5 becomes 3 and then 1, while time 2 stays 2; a Duration of 0
            // disables wrapping.
            for (; time > Duration && Duration > 0; )
            {
                time -= Duration;
            }

            if (time < 0)
            {
                time = 0;
            }

            if (LoadAsCompressed)
            {
                CompressedBone bone = CompressedBones[boneIndex];

                if (bone != null)
                {
                    NeoBone.VirtualKeyFrame_CalculateRelativeTransformation(time, bone, ResultRot, ResultTransl);
                    return;
                }
            }
            else
            {
                NeoBone bone = Bones[boneIndex];

                if (bone != null)
                {
                    bone.CalculateRelativeTransformation(time, ResultRot, ResultTransl);
                    return;
                }
            }

            // A missing track yields identity rotation and zero translation.
            ResultRot.SetAs_Identity();
            ResultTransl.SetValue(0, 0, 0);
        }

        public void CalculateRelative(BotFrame[] FrameHierarchy)
        {
            // Scratch values shared by every level of the recursion; each keyframe resets them
            // before use.
            parentV = Vector3Class.Create();
            parentQ = new QuaternionClass();

            CalculateRelative(FrameHierarchy, 0, -1);
        }

        /// <summary>
        /// Handles the sibling chain first, then this frame's keyframes, then its children. A frame
        /// with no track passes its own parent on, so parent is always -1 or a frame whose track
        /// exists, and children are expressed against the nearest animated ancestor.
        /// </summary>
        void CalculateRelative(BotFrame[] FrameHierarchy, int current, int parent)
        {
            if (current < 0)
            {
                return;
            }

            CalculateRelative(FrameHierarchy, FrameHierarchy[current].Sibling, parent);

            if (Bones[current] != null)
            {
                for (int count = 0; count < Bones[current].KeyFrames.Count; count++)
                {
                    // Saves the keyframe's values before they are overwritten below; by the time
                    // children are processed, this frame's keyframes already hold relative values,
                    // with the earlier ones kept in Creation_Rotation and Creation_Translation.
                    Bones[current].KeyFrames[count].PrepCreation();

                    float time = Bones[current].KeyFrames[count].StartTime;

                    parentQ.SetAs_Identity();
                    parentV.SetValue(0, 0, 0);

                    // At the root the parent transform stays identity, so root keyframes keep
                    // their values.
                    if (parent >= 0)
                    {
                        Bones[parent].CalculateNonRelativeTransformation(time, parentQ, parentV);
                    }

                    // Builds the parent's matrix from its rotation and translation at this
                    // keyframe's start time, then inverts it.
                    MatrixClass invParentMat = MatrixClass.Create();

                    parentQ.GetRotationMatrix(GlobalTempValues.AnimateThread.TempMatrix_1);
                    GlobalTempValues.AnimateThread.TempMatrix_2.SetAs_Translation(parentV);

                    invParentMat.SetAs_Multiply(GlobalTempValues.AnimateThread.TempMatrix_1, GlobalTempValues.AnimateThread.TempMatrix_2);
                    invParentMat.Invert();

                    MatrixClass tempMat = MatrixClass.Create();

                    Bones[current].KeyFrames[count].NeoRotation.GetRotationMatrix(GlobalTempValues.AnimateThread.TempMatrix_1);
                    GlobalTempValues.AnimateThread.TempMatrix_2.SetAs_Translation(Bones[current].KeyFrames[count].NeoTranslation);

                    tempMat.SetAs_Multiply(GlobalTempValues.AnimateThread.TempMatrix_1, GlobalTempValues.AnimateThread.TempMatrix_2);
                    // Multiplying the keyframe matrix by the inverse parent matrix gives the
                    // relative transform, which is then split back into translation and rotation
                    // and written over the keyframe.
                    tempMat.SetAs_Multiply(tempMat, invParentMat);

                    tempMat.GetTranslation(Bones[current].KeyFrames[count].NeoTranslation);
                    tempMat.RemoveTranslation();
                    Bones[current].KeyFrames[count].NeoRotation.SetAs_RotationMatrix(tempMat);
                }

                CalculateRelative(FrameHierarchy, FrameHierarchy[current].FirstChild, current);
            }
            else
            {
                CalculateRelative(FrameHierarchy, FrameHierarchy[current].FirstChild, parent);
            }
        }

        #endregion

        public bool BoneIsNull(int Index)
        {
            if (LoadAsCompressed)
            {
                return (CompressedBones[Index] == null);
            }
            else
            {
                return (Bones[Index] == null);
            }
        }

        internal float GetBoneWeight(int Index)
        {
            if (LoadAsCompressed)
            {
                return CompressedBones[Index].Weight;
            }

            return Bones[Index].Weight;
        }
    }
}
