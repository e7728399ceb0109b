/*
 * Holds one bone's key frames and turns a time in seconds into a rotation and translation for that
 * bone. A bone is built either from a supplied list, which is sorted and sets Duration from the
 * last frame's end, or by reading its fields back in the order Write emits them. A cached frame
 * cursor, weight and time, refreshed by updateCurrentKeyFrame, are shared by both transformation
 * methods, so playing forward only scans on from the last frame found. The static compressed
 * methods copy the frames into a CompressedBone's flat arrays and repeat the same lookup and blend
 * against state held on that CompressedBone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using MadMan3D.Definitions;
using Base3DWrappers;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure
{
    public class NeoBone
    {
        /// <summary>
        /// Kept in start-time order; the lookup scan and the Duration taken from the last entry
        /// both rely on that order.
        /// </summary>
        public List<NeoKeyFrame> KeyFrames;
        public float Weight = 1f;
        public float Duration;
        public int Index = -1;
        //this tells us which keyframe we're currently starting at, to slightly optimize calls to CalculateRelativeTransformation
        private int currentKeyFrame = 0;
        /// <summary>
        /// 1 means the pose of currentKeyFrame is used as is; a value below 1 means the time falls
        /// in the gap after that frame's EndTime, and the pose is blended toward the next frame.
        /// </summary>
        private float currentWeight = 1; 
        /// <summary>
        /// Starts at -1 so that the first lookup at any other time runs the scan; a repeated time
        /// returns early with the cached cursor and weight.
        /// </summary>
        private float currentTime = -1;
        #region Constructors
        //Code in GameAnimation should allow for missing bones, so index does not have to refer to a bone within an animation
        //an important assumption is that the index of the bone corresponds to the order it was added in (for efficiency)
        public NeoBone(int index, List<NeoKeyFrame> keyFrames)
        {
            Index = index;
            KeyFrames = keyFrames;
            // Sorting also sets Duration, so the list needs at least one key frame; an empty list
            // makes the last index -1 and the indexer throws.
            SortKeyFrames();
        }
        /// <summary>
        /// Reads Index, Duration, Weight, a frame count and then the frames, mirroring Write; the
        /// frames are not sorted here, so lookups rely on the stored order.
        /// </summary>
        public NeoBone(BinaryReader breader)
        {
            Index = breader.ReadInt32();
            Duration = breader.ReadSingle();
            Weight = breader.ReadSingle();
            int KeyFrameCount = breader.ReadInt32();
            KeyFrames = new List<NeoKeyFrame>();
            for (int c = 0; c < KeyFrameCount; c++)
            {
                KeyFrames.Add(new NeoKeyFrame(breader));
            }
        }
        #endregion
        /// <summary>
        /// The field order here must match the BinaryReader constructor exactly, or every later
        /// read is misaligned.
        /// </summary>
        public void Write(BinaryWriter bwriter)
        {
            bwriter.Write(Index);
            bwriter.Write(Duration);
            bwriter.Write(Weight);
            bwriter.Write(KeyFrames.Count);
            foreach (NeoKeyFrame keyframe in KeyFrames)
            {
                keyframe.Write(bwriter);
            }
        }

        #region Methods

        private void SortKeyFrames()
        {
            KeyFrames.Sort();
            Duration = KeyFrames[KeyFrames.Count - 1].EndTime;
        }

        /// <summary>
        /// Merges equal neighbours first, then drops middle frames that ValueImplied reports as
        /// covered by their neighbours; each step prints a count line only when it removed
        /// something.
        /// </summary>
        public void Optimise()
        {
            OptimiseKeyframeRepetitions();
            OptimiseTest();
        }

        private void OptimiseKeyframeRepetitions()
        {
            int oldcount = KeyFrames.Count;
            int c = 0;
            while (c < KeyFrames.Count - 1)
            {
                // c is not advanced after a merge, so a whole run collapses into its first frame:
                // A(0-1), A(1-2), A(2-3) becomes one A spanning 0 to 3.
                if (KeyFrames[c].ValueEquals(KeyFrames[c + 1]))
                {
                    KeyFrames[c].EndTime = KeyFrames[c + 1].EndTime;
                    KeyFrames.RemoveAt(c + 1);
                }
                else
                {
                    c++;
                }
            }
            if (oldcount != KeyFrames.Count)
            {
                Console.WriteLine(String.Format("Valeq reduced key frames from {0} to {1}", oldcount, KeyFrames.Count));
            }
        }
        private void OptimiseTest()
        {
            int oldcount = KeyFrames.Count;
            int c = 0;
            while (c < KeyFrames.Count - 2)
            {
                // Each middle frame is tested against its two neighbours; after a removal, the
                // frame that moved into c + 1 is tested against the same left frame, so a run of
                // removable frames shrinks one at a time.
                if (KeyFrames[c + 1].ValueImplied(KeyFrames[c], KeyFrames[c + 2]))
                {
                    KeyFrames.RemoveAt(c + 1);
                }
                else
                {
                    c++;
                }
            }
            if (oldcount != KeyFrames.Count)
            {
                Console.WriteLine(String.Format("Valimpl reduced key frames from {0} to {1}", oldcount, KeyFrames.Count));
            }
        }

        #region Clipping
        /// <summary>
        /// Keeps only the first key frame and resets the cursor and weight, so the next lookup
        /// cannot index a removed frame; Duration and currentTime keep their old values.
        /// </summary>
        internal void ClipTo1Frame()
        {
            NeoKeyFrame keyFrame = KeyFrames[0];
            KeyFrames.Clear();
            KeyFrames.Add(keyFrame);
            currentKeyFrame = 0;
            currentWeight = 1;
        }
        #endregion

        private void updateCurrentKeyFrame(float timeInSeconds)
        {
            // Same time as the last call, so the cached cursor and weight still hold.
            if (Math.Abs(currentTime - timeInSeconds) <= 0) { return; }
            // The scan only moves forward, so going back in time restarts it at frame 0.
            if (timeInSeconds < currentTime) { currentKeyFrame = 0; }
            currentTime = timeInSeconds;

            // Example: with frames starting at 0, 1 and 2 and t = 1.5, the cursor is set to 0,
            // then to 1, and the scan stops at frame 2 with the cursor left at 1.
            for (int c = currentKeyFrame; c < KeyFrames.Count; c++)
            {
                if (KeyFrames[c].StartTime > timeInSeconds)
                {
                    // First frame starting after the time ends the scan; the frame before it is
                    // current. A time before frame 0's start uses frame 0.
                    currentKeyFrame = Math.Max(c - 1, 0);
                    break;
                }
                else
                {
                    currentKeyFrame = c;
                }
            }
            if (currentKeyFrame == KeyFrames.Count - 1)
            {
                //end of sequence
                currentWeight = 1;
            }
            else
            {
                // Inside the current frame's own span the pose is used unblended.
                if (KeyFrames[currentKeyFrame].EndTime > timeInSeconds)
                {
                    currentWeight = 1;
                }
                else
                {   //in between
                    // Weight falls from 1 at EndTime to 0 at the next frame's start: with EndTime
                    // 1, next start 2 and t = 1.25, it is (2 - 1.25) / (2 - 1) = 0.75, so callers
                    // blend 0.25 toward the next frame.
                    currentWeight = ((KeyFrames[currentKeyFrame + 1].StartTime - timeInSeconds) /
                    (KeyFrames[currentKeyFrame + 1].StartTime - KeyFrames[currentKeyFrame].EndTime));
                }
            }
        }

        /// <summary>
        /// only used for testing purposes - relative transformations are very quick to calculate in normal circumstances
        /// Also, these can be sent straight to the hardware for continuous bone animation
        /// </summary>
        public void CalculateRelativeTransformation(float timeInSeconds, QuaternionClass ResultRot, Vector3Class ResultTransl)
        {
            // Both transformation methods share the cursor, weight and cached time, so calls made
            // at the same time reuse one lookup.
            updateCurrentKeyFrame(timeInSeconds);
            // A weight of exactly 1 copies the frame's values; any other weight reads
            // currentKeyFrame + 1, which the last-frame case never reaches because it forces the
            // weight to 1.
            if (Math.Abs(1 - currentWeight) <= 0)
            {
                ResultRot.SetValue(KeyFrames[currentKeyFrame].NeoRotation);
                ResultTransl.SetValue(KeyFrames[currentKeyFrame].NeoTranslation);
                return;
            }
            // The blend factor is 1 - currentWeight, the fraction of the gap already passed.
            ResultRot.SetAs_SLerp(KeyFrames[currentKeyFrame].NeoRotation, KeyFrames[currentKeyFrame + 1].NeoRotation, 1 - currentWeight);
            ResultTransl.SetAs_Lerp(KeyFrames[currentKeyFrame].NeoTranslation, KeyFrames[currentKeyFrame + 1].NeoTranslation, 1 - currentWeight);
        }

        /// <summary>
        /// to be used with Machine Animations
        /// </summary>
        public void CalculateNonRelativeTransformation(float timeInSeconds, QuaternionClass ResultRot, Vector3Class ResultTransl)
        {
            // Uses the same lookup as CalculateRelativeTransformation but reads the frames'
            // Creation_Rotation and Creation_Translation instead.
            updateCurrentKeyFrame(timeInSeconds);
            if (Math.Abs(1 - currentWeight) <= 0)
            {
                ResultRot.SetValue(KeyFrames[currentKeyFrame].Creation_Rotation);
                ResultTransl.SetValue(KeyFrames[currentKeyFrame].Creation_Translation);
                return;
            }
            ResultRot.SetAs_SLerp(KeyFrames[currentKeyFrame].Creation_Rotation, KeyFrames[currentKeyFrame + 1].Creation_Rotation, 1 - currentWeight);
            ResultTransl.SetAs_Lerp(KeyFrames[currentKeyFrame].Creation_Translation, KeyFrames[currentKeyFrame + 1].Creation_Translation, 1 - currentWeight);
        }
        #endregion

        #region Compressed

        /// <summary>
        /// Packs the frames into flat arrays of seven floats per frame, rotation components 0 to 3
        /// followed by translation components 0 to 2, so frame 2 occupies _Data[14] to _Data[20];
        /// start and end times go into parallel arrays indexed by frame.
        /// </summary>
        public static CompressedBone CreateCompressedKeyFrameArray(NeoBone Bone)
        {
            int frameCount = Bone.KeyFrames.Count;
            CompressedBone CB = new CompressedBone();
            CB.Count = frameCount;

            CB.Weight = Bone.Weight;

            CB._Data = new float[frameCount * 7];
            CB._StartTimes = new float[frameCount];
            CB._EndTimes = new float[frameCount];

            for (int c = 0; c < frameCount; c++)
            {
                NeoKeyFrame frame = Bone.KeyFrames[c];

                for (int c2 = 0; c2 < 4; c2++) { CB._Data[c * 7 + c2] = frame.NeoRotation[c2]; }
                for (int c2 = 0; c2 < 3; c2++) { CB._Data[c * 7 + 4 + c2] = frame.NeoTranslation[c2]; }

                CB._StartTimes[c] = frame.StartTime;
                CB._EndTimes[c] = frame.EndTime;
            }
            return CB;
        }

        /// <summary>
        /// Mirrors updateCurrentKeyFrame, but the cursor, weight and cached time live on the
        /// CompressedBone, so each packed bone keeps its own playback position.
        /// </summary>
        private static void CompressedBone_updateCurrentKeyFrame(float timeInSeconds, CompressedBone CB)
        {
            if (Math.Abs(CB.currentTime - timeInSeconds) <= 0) { return; }
            if (timeInSeconds < CB.currentTime) { CB.currentKeyFrame = 0; }
            CB.currentTime = timeInSeconds;
            for (int c = CB.currentKeyFrame; c < CB.Count; c++)
            {
                if (CB.GetStartTime(c) > timeInSeconds)
                {
                    CB.currentKeyFrame = Math.Max(c - 1, 0);
                    break;
                }
                else
                {
                    CB.currentKeyFrame = c;
                }
            }
            if (CB.currentKeyFrame == CB.Count - 1)
            {
                //end of sequence
                CB.currentWeight = 1;
            }
            else
            {
                if (CB.GetEndTime(CB.currentKeyFrame) > timeInSeconds)
                {
                    CB.currentWeight = 1;
                }
                else
                {   //in between
                    CB.currentWeight = ((CB.GetStartTime(CB.currentKeyFrame + 1) - timeInSeconds) /
                    (CB.GetStartTime(CB.currentKeyFrame + 1) - CB.GetEndTime(CB.currentKeyFrame)));
                }
            }
        }

        /// <summary>
        /// One temporary pair shared by every call of
        /// VirtualKeyFrame_CalculateRelativeTransformation; it holds the next frame's values and is
        /// reused instead of being created per call.
        /// </summary>
        private static QuaternionClass CompressedTempQ = new QuaternionClass();
        private static Vector3Class CompressedTempV = Vector3Class.Create();

        /// <summary>
        /// Works like CalculateRelativeTransformation but reads the packed _Data layout, with
        /// rotation at offset frame * 7 and translation at frame * 7 + 4.
        /// </summary>
        public static void VirtualKeyFrame_CalculateRelativeTransformation(float timeInSeconds, CompressedBone CB, QuaternionClass ResultRot, Vector3Class ResultTransl)
        {
            CompressedBone_updateCurrentKeyFrame(timeInSeconds, CB);
            if (Math.Abs(1 - CB.currentWeight) <= 0)
            {
                for (int c = 0; c < 4; c++)
                {   //we've got an interesting idea of ResultRot[0] = rot.Q.X but I suppose it works. Unsafe.
                    ResultRot[c] = CB.GetData(CB.currentKeyFrame * 7 + c);
                }
                for (int c = 0; c < 3; c++)
                {
                    ResultTransl[c] = CB.GetData(CB.currentKeyFrame * 7 + 4 + c);
                }
                return;
            }
            // The current frame goes into the result objects and the next frame into the shared
            // temporaries; the blend then writes back over the result using 1 - currentWeight.
            for (int c = 0; c < 4; c++)
            {
                ResultRot[c] = CB.GetData(CB.currentKeyFrame * 7 + c);
                CompressedTempQ[c] = CB.GetData((CB.currentKeyFrame + 1) * 7 + c);
            }
            for (int c = 0; c < 3; c++)
            {
                ResultTransl[c] = CB.GetData(CB.currentKeyFrame * 7 + 4 + c);
                CompressedTempV[c] = CB.GetData((CB.currentKeyFrame + 1) * 7 + 4 + c);
            }
            ResultRot.SetAs_SLerp(ResultRot, CompressedTempQ, 1 - CB.currentWeight);
            ResultTransl.SetAs_Lerp(ResultTransl, CompressedTempV, 1 - CB.currentWeight);
        }
        #endregion
    }
}
