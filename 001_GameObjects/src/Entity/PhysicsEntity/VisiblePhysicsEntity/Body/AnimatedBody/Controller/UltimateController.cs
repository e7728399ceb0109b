/*
 * Drives skeletal animation for one animated body: it keeps a looping background set and an
 * optional foreground set, advances their time and fires their timed callbacks, and turns each
 * bone's rotation and translation into matrices. When the foreground animation changes, bones
 * blend from the pose last shown toward the new one. The bone matrices are then pushed down the
 * frame hierarchy and combined with offset matrices into the skinning matrices each mesh frame
 * holds. A static list of controllers lets a shared pass (AnimationThread) do the bone work for
 * all of them under one lock; otherwise Animate does it inline. AnimationSet objects are reused
 * through a two-stage pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Microsoft.Xna.Framework;

using Utilities;
using Base3DWrappers;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Rendering;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller
{
    /// <summary>
    /// Per-body animation controller; instances register themselves in the static Controllers list
    /// on construction and leave it only after Dispose, or after an AnimationThread pass once the
    /// thread override is on.
    /// </summary>
    public class UltimateController
    {
        /// <summary>
        /// Count of bones, used to size the shared static arrays and the per-instance override
        /// arrays.
        /// </summary>
        private int boneCount;
        private GameAnimatedBody ParentBody;
        /// <summary>
        /// Frame hierarchy indexed by BotFrame.index; index 0 is the root that UpdateBoneFrames
        /// starts from.
        /// </summary>
        private BotFrame[] BoneFrames;

        /// <summary>
        /// Sets up shared and per-frame buffers, fills the set pool, makes a looping background set
        /// from default_animation the current one, and registers the controller.
        /// </summary>
        public UltimateController(AnimationCollection collection, int boneCount, NeoAnimation default_animation, BotFrame[] bot_frames, GameAnimatedBody ParentBody)
        {
            this.ParentBody = ParentBody;
            BoneFrames = bot_frames;
            this.boneCount = boneCount;

            _collection = collection;

            // The static bone arrays are shared by every controller and only ever grow, so they
            // end up sized for the largest bone count seen.
            lock (_transformations)
            {
                if (boneCount > _transformations.Length)
                {
                    // At this point the override is off, so _transformations still reads the old
                    // static array; after the reassignment below it reads the new one, which is
                    // how the old matrices get copied across.
                    MatrixClass[] temp = _transformations;
                    _transformations_static = new MatrixClass[boneCount];
                    _animated_static = new bool[boneCount];

                    temp.CopyTo(_transformations, 0);

                    for (int i = temp.Length; i < boneCount; i++)
                    {
                        _transformations[i] = MatrixClass.CreateFromIdentity();                                                
                        _animated[i] = false;
                    }
                }                              
            }

            // Initial capacity five for each list of AnimationSets.
            LayeredAnimationSets = new ExtendableArray<AnimationSet>(5);
            PreRecycledAnimationSets = new ExtendableArray<AnimationSet>(5);
            RecycledAnimationSets = new ExtendableArray<AnimationSet>(5);
            // Pre-fills the free pool with BaseArray.Length minus three fresh sets, so early
            // requests need no allocation.
            for (int i = 0; i < RecycledAnimationSets.BaseArray.Length - 3; i++)
            {
                RecycledAnimationSets.Add(new AnimationSet());
            }

            // TimeStep(0) initialises the set's time state before it is ever sampled.
            BackupAnimation = new AnimationSet();
            BackupAnimation.SetInfo(default_animation, true);
            BackupAnimation.TimeStep(0f);
            CurrentAnimation = BackupAnimation;

            // Per-frame buffers are preallocated once so the per-tick update reuses them instead
            // of allocating.
            tempFrameMatrices = new MatrixClass[BoneFrames.Length];
            MergeFromRotations = new QuaternionClass[BoneFrames.Length];//getting rid of garrbage here
            MergeFromTranslations = new Vector3Class[BoneFrames.Length];
            LastRotations = new QuaternionClass[BoneFrames.Length];
            LastTranslations = new Vector3Class[BoneFrames.Length];
            for (int i = 0; i < BoneFrames.Length; i++)
            {
                tempFrameMatrices[i] = MatrixClass.Create();
                MergeFromRotations[i] = new QuaternionClass();
                MergeFromRotations[i].SetAs_Identity();
                MergeFromTranslations[i] = Vector3Class.Create();
                LastRotations[i] = new QuaternionClass();
                LastRotations[i].SetAs_Identity();
                LastTranslations[i] = Vector3Class.Create();
            }


            // Keepers is resized to the new controller count and emptied before the next pass
            // fills it again.
            lock (ControllersLock)
            {
                Controllers.Add(this);

                Keepers.SetLength(Controllers.Count);
                Keepers.Clear();
            }
        }

        /// <summary>
        /// Replaces the background animation and makes it current, dropping any foreground; both
        /// old sets go to the pool.
        /// </summary>
        public void UpdateDefaultAnimation(NeoAnimation default_animation)
        {
            if (CurrentAnimation != BackupAnimation) Recycle(CurrentAnimation);
            Recycle(BackupAnimation);

            BackupAnimation = new AnimationSet();
            BackupAnimation.SetInfo(default_animation, true);
            BackupAnimation.TimeStep(0f);

            CurrentAnimation = BackupAnimation;
        }
        /// <summary>
        /// Resolves to this controller's private arrays once the override is on, otherwise to the
        /// static arrays shared by every controller.
        /// </summary>
        private MatrixClass[] _transformations
        {
            get
            {
                if (AnimationThreadOverride)
                {
                    return _transformations_override;
                }
                else
                {
                    return _transformations_static;
                }
            }
        }
        private bool[] _animated
        {
            get
            {
                if (AnimationThreadOverride)
                {
                    return _animated_override; ;
                }
                else
                {
                    return _animated_static;
                }
            }
        }
        /// <summary>
        /// Shared by every controller: values here only belong to this controller between its own
        /// SetBoneTransforms and UpdateBoneFrames within one BoneUpdateThread call.
        /// </summary>
        private static MatrixClass[] _transformations_static = new MatrixClass[0];
        private static bool[] _animated_static = new bool[0];
        /// <summary>
        /// Reads the array chosen by _animated, so without the override it reflects whichever
        /// controller last wrote that bone.
        /// </summary>
        public bool BoneIsAnimated(int index)
        {
            return _animated[index];
        }
        /// <summary>
        /// Only empties the set lists and sets the flag; the controller is removed from Controllers
        /// by the next AnimationThread or ClearDisposed.
        /// </summary>
        public void Dispose()
        {
            RecycledAnimationSets.ClearAndNull(null);
            LayeredAnimationSets.ClearAndNull(null);
            PreRecycledAnimationSets.ClearAndNull(null);

            Disposed = true;
        }

        private bool AnimationThreadOverride;
        private MatrixClass[] _transformations_override;
        private bool[] _animated_override;

        private bool Disposed;

        /// <summary>
        /// Pose each bone blends from while merge_value is below 1.
        /// </summary>
        private QuaternionClass[] MergeFromRotations;
        private Vector3Class[] MergeFromTranslations;
        /// <summary>
        /// Set whenever CurrentAnimation is replaced; SetBoneTransforms consumes it once to move
        /// the last shown pose into the merge source.
        /// </summary>
        private bool CurrentAniSwitch;

        /// <summary>
        /// Pose actually produced on the last update, before extra rotations are applied.
        /// </summary>
        private QuaternionClass[] LastRotations;
        private Vector3Class[] LastTranslations;

        #region Animation Thread

        /// <summary>
        /// Order matters: local bone matrices must be written before the hierarchy pass reads them.
        /// </summary>
        private void BoneUpdateThread(float SecondsElasped)
        {
            SetBoneTransforms();
            UpdateBoneFrames(SecondsElasped);
        }
        private void SetBoneTransforms()
        {
            // Swapping instead of copying makes the pose last shown (possibly mid-blend) the start
            // of the new blend, and reuses the old merge arrays as the next Last buffers.
            if (CurrentAniSwitch)
            {
                Vector3Class[] temp_vec_swap = LastTranslations;
                QuaternionClass[] temp_quat_swap = LastRotations;

                LastTranslations = MergeFromTranslations;
                LastRotations = MergeFromRotations;

                MergeFromTranslations = temp_vec_swap;
                MergeFromRotations = temp_quat_swap;

                CurrentAniSwitch = false;
            }

            // Only the collection's animated bones are written; other entries keep whatever they
            // already held.
            for (int i = 0; i < _collection.AnimatedBones.Length; i++)
            {
                int index = _collection.AnimatedBones[i];

                GetBoneTransform(index, _transformations[index]);
            }		
        }
        /// <summary>
        /// Scratch objects reused by every bone each tick to avoid allocations.
        /// </summary>
        private Vector3Class BoneAniThreadTempV = Vector3Class.Create();
        private MatrixClass BoneAniThreadTempM = MatrixClass.Create();
        private MatrixClass BoneAniThreadTempM2 = MatrixClass.Create();
        private QuaternionClass BoneAniThreadTempQ = new QuaternionClass();
        private QuaternionClass BoneAniThreadTempQ2 = new QuaternionClass();
        private QuaternionClass tempQ = new QuaternionClass();
        /// <summary>
        /// Samples CurrentAnimation at its ani_time, blends from the merge pose, applies any extra
        /// rotation and writes rotation times translation into Result.
        /// </summary>
        private void GetBoneTransform(int BoneIndex, MatrixClass Result)
        {
            // A bone with no track gets identity and its blend state is reset, so a later track on
            // it starts from the rest pose.
            if (CurrentAnimation.animation.BoneIsNull(BoneIndex))
            {
                Result.SetAs_Identity();

                _animated[BoneIndex] = false;

                MergeFromTranslations[BoneIndex].SetValue(0f, 0f, 0f);
                MergeFromRotations[BoneIndex].SetAs_Identity();
                LastTranslations[BoneIndex].SetValue(0f, 0f, 0f);
                LastRotations[BoneIndex].SetAs_Identity();

                return;
            }

            _animated[BoneIndex] = true;

            CurrentAnimation.animation.GetBoneTransform(BoneIndex, CurrentAnimation.ani_time, BoneAniThreadTempQ, BoneAniThreadTempV);


            // Blend factor 0 keeps the merge pose, 1 gives the new pose; e.g. 0.25 moves a quarter
            // of the way. Once blending ends the merge pose follows the live pose, so the next
            // switch starts from it.
            if (CurrentAnimation.merge_value < 1f)
            {
                BoneAniThreadTempQ.SetAs_SLerp(MergeFromRotations[BoneIndex], BoneAniThreadTempQ, CurrentAnimation.merge_value);
                BoneAniThreadTempV.SetAs_Lerp(MergeFromTranslations[BoneIndex], BoneAniThreadTempV, CurrentAnimation.merge_value);
            }
            else
            {
                MergeFromTranslations[BoneIndex].SetValue(BoneAniThreadTempV);
                MergeFromRotations[BoneIndex].SetValue(BoneAniThreadTempQ);
            }
            // Stored before extra rotations, so extra rotations never leak into later blends.
            LastTranslations[BoneIndex].SetValue(BoneAniThreadTempV);
            LastRotations[BoneIndex].SetValue(BoneAniThreadTempQ);

            // Each bone's Vector3 is read as yaw, pitch and roll and combined with the animated
            // rotation; the array must cover every animated bone index.
            if (extra_bone_rotations != null) 
            {
                tempQ.SetAs_YawPitchRoll(extra_bone_rotations[BoneIndex]);
                BoneAniThreadTempQ.SetAs_Concatenate(BoneAniThreadTempQ, tempQ);
            }


            BoneAniThreadTempM.SetAs_Translation(BoneAniThreadTempV);

            BoneAniThreadTempQ.GetRotationMatrix(BoneAniThreadTempM2);

            // Rotation matrix times translation matrix, in that order.
            Result.SetAs_Multiply(BoneAniThreadTempM2, BoneAniThreadTempM);


        }

        /// <summary>
        /// Root identity for the hierarchy pass; the recursion overwrites it, and SetUpBoneMatrices
        /// then reuses it as scratch, so it is reset at the start of each update.
        /// </summary>
        private MatrixClass AniParent = MatrixClass.Create();
        private void UpdateBoneFrames(float elapsedTimeInSeconds)
        {
            // Starts from the root frame at index 0.
            AniParent.SetAs_Identity();

            UpdateFrameMatrices(BoneFrames[0],
                AniParent,
                elapsedTimeInSeconds);

            SetUpBoneMatrices();

        }
        /// <summary>
        /// One combined matrix per frame index; each frame keeps its own so a child sees its
        /// parent's result after siblings have run.
        /// </summary>
        private MatrixClass[] tempFrameMatrices;
        /// <summary>
        /// Controller whose state is waiting to be copied by the next AnimationThread pass; null
        /// when nothing is pending.
        /// </summary>
        private UltimateController Clone;
        private Vector3Class[] extra_bone_rotations;
        /// <summary>
        /// Walks the first-child and next-sibling links; a negative link means none. A frame
        /// without animation passes its parent's matrix through unchanged.
        /// </summary>
        private void UpdateFrameMatrices(BotFrame frame, MatrixClass parentMatrix, float elapsedTimeInSeconds)
        {
            if (frame == null) return;

            MatrixClass tempMatrix = tempFrameMatrices[frame.index];

            tempMatrix.SetValue(parentMatrix);

            if (BoneIsAnimated(frame.index))
            {
                tempMatrix.SetAs_Multiply(_transformations[frame.index], parentMatrix);
                frame.SetCombinedTransformationMatrix(tempMatrix);
            }
            else
            {
                frame.SetCombinedTransformationMatrix(parentMatrix);
            }


            // Siblings must be visited before parentMatrix is overwritten below, since they share
            // this frame's parent.
            if (frame.Sibling >= 0)
            {
                UpdateFrameMatrices(BoneFrames[frame.Sibling], parentMatrix, elapsedTimeInSeconds);
            }

            if (frame.FirstChild >= 0)
            {
                // parentMatrix is one shared object; it now becomes this frame's combined matrix
                // for the child subtree.
                parentMatrix.SetValue(tempMatrix);
                UpdateFrameMatrices(BoneFrames[frame.FirstChild], parentMatrix, elapsedTimeInSeconds);
            }
        }
        /// <summary>
        /// For each frame that carries meshes, skinning matrix j is offset matrix j times the
        /// combined matrix of frame frameMatrixIndices[j].
        /// </summary>
        private void SetUpBoneMatrices()
        {
            for (int i = 0; i < BoneFrames.Length; i++)
            {
                BotFrame f = BoneFrames[i];
                if (f == null) continue;

                if (f.meshIndices != null && f.meshIndices.Length > 0)
                {
                    for (int j = 0; j < f.boneCount; j++)
                    {
                        AniParent.SetAs_Multiply(f.offsetMatrices[j],
                            BoneFrames[f.frameMatrixIndices[j]].CombinedTransformationMatrix);
                        f.BoneMatrices[j].SetValue(AniParent);
                    }

                    f.BoneMatricesUpdate();
                }
            }
        }
        /// <summary>
        /// Copies the layered sets now (null slots kept as null) and queues the frame matrices to
        /// be copied on the animation pass through the Clone field.
        /// </summary>
        internal void ImportAnimationState(UltimateController Clone)
        {
            this.Clone = Clone;

            LayeredAnimationSets.Clear();
            for (int i = 0; i < Clone.LayeredAnimationSets.Count; i++)
            {
                if (Clone.LayeredAnimationSets[i] == null)
                {
                    LayeredAnimationSets.Add(null);
                    continue;
                }

                AnimationSet set = GetAnimationSet();
                set.Clone(Clone.LayeredAnimationSets[i]);
                LayeredAnimationSets.Add(set);
            }

            SetUpBoneMatrices();
        }
        /// <summary>
        /// Runs inside the AnimationThread lock; expects Clone to have at least as many frames and
        /// every entry here non-null.
        /// </summary>
        private void ImportAnimationStateThread()
        {
            for (int i = 0; i < BoneFrames.Length; i++)
            {
                BoneFrames[i].SetCombinedTransformationMatrix(Clone.BoneFrames[i].CombinedTransformationMatrix);
            }

            Clone = null;
        }

        public void SetExtraBoneRotations(Vector3Class[] bone_rotations)
        {
            this.extra_bone_rotations = bone_rotations;
        }
        #endregion
        /// <summary>
        /// Gives this controller private bone arrays and takes it out of the shared pass, so
        /// Animate updates its bones itself. Calling it again does nothing.
        /// </summary>
        public void EnableAnimationThreadOverride()
        {
            if (AnimationThreadOverride) return;

            _transformations_override = new MatrixClass[boneCount];
            _animated_override = new bool[boneCount];

            for (int i = 0; i < boneCount; i++)
            {
                _transformations_override[i] = MatrixClass.Create();
            }

            AnimationThreadOverride = true;
        }
        /// <summary>
        /// Switches each mesh-carrying frame to the locked bone-update mode; frames without meshes
        /// are skipped.
        /// </summary>
        public void EnableExtraRenderBoneMatrices()
        {
            for (int i = 0; i < BoneFrames.Length; i++)
            {
                BotFrame f = BoneFrames[i];
                if (f == null) continue;

                if (f.meshIndices != null && f.meshIndices.Length > 0)
                {
                    f.SetUpLockedBoneUpdate();
                }
            }
        }
        /// <summary>
        /// Looping sets are left alone, so the background set keeps its callbacks; only a
        /// foreground set loses them.
        /// </summary>
        public void ClearForegroundAnimationCallbacks()
        {
            if (CurrentAnimation.looping) return;

            CurrentAnimation.time_event.Clear();
            CurrentAnimation.event_time.Clear();
        }
		/// <summary>
		/// Matches by animation name only, not by offsets or speed.
		/// </summary>
		public bool IsCurrentBGAnimation(AnimationInfo Ani)
		{
			return BackupAnimation.Name == Ani.Animation;
		}
		public bool IsCurrentAnimation(AnimationInfo Ani)
		{
			return CurrentAnimation.Name == Ani.Animation;
		}
		public void UpdateBGSpeedTweak(float SpeedTweak)
		{
			BackupAnimation.SpeedTweak = SpeedTweak;
		}

		public float AnimationTime_BG
		{
			get { return BackupAnimation.ani_time; }
		}
		/// <summary>
		/// Seconds left before EndTime in the background set.
		/// </summary>
		public float AnimationRemainingTime_BG
		{
			get { return BackupAnimation.EndTime - BackupAnimation.ani_time; }
		}
		public float AnimationDuration_BG
		{
			get { return BackupAnimation.EndTime - BackupAnimation.StartTime; }
		}
		public bool HasForegroundAni
		{
			get { return CurrentAnimation != BackupAnimation; }
		}
		/// <summary>
		/// The foreground getters return 0 when no foreground set is running.
		/// </summary>
		public float AnimationTime_FG
		{
			get
			{
				if (CurrentAnimation == BackupAnimation) return 0f;
				return CurrentAnimation.ani_time;
			}
		}
		public float AnimationRemainingTime_FG
		{
			get
			{
				if (CurrentAnimation == BackupAnimation) return 0f;
				return CurrentAnimation.EndTime - CurrentAnimation.ani_time;
			}
		}
		public float AnimationDuration_FG
		{
			get
			{
				if (CurrentAnimation == BackupAnimation) return 0f;
				return CurrentAnimation.EndTime - CurrentAnimation.StartTime;
			}
		}
		internal NeoAnimation GetAnimationInfo(EntityNameStruct Name)
		{
			return _collection.GetAnimation(Name);
		}
		private AnimationCollection _collection;
	

		#region Animation Hook

		/// <summary>
		/// Asks the collection for the animation and discards the returned value.
		/// </summary>
		public void LoadAnimation(EntityNameStruct AnimationName)
		{
			_collection.GetAnimation(AnimationName);
		}

		#endregion
		#region Static Parts

		#region Animation thread

		/// <summary>
		/// Shared state for the static pass; Controllers and Keepers are swapped after each filter
		/// so neither is rebuilt from scratch.
		/// </summary>
		private static GameInstance GameInstance;
        private static bool AnimationThreadActive = false;
        private static ExtendableArray<UltimateController> Controllers = new ExtendableArray<UltimateController>(100);
        private static ExtendableArray<UltimateController> Keepers = new ExtendableArray<UltimateController>(100);
        private static readonly object ControllersLock = new object();
        /// <summary>
        /// Only records the instance and sets the flag; throws if called twice without
        /// KillAnimationThread in between. While the flag is set, Animate leaves bone work to
        /// AnimationThread.
        /// </summary>
        public static void BeginAnimationThread(GameInstance GI)
        {
            if (AnimationThreadActive) throw new Exception("Double Start : AB Animation Thread");

            GameInstance = GI;

            AnimationThreadActive = true;
        }
        public static void KillAnimationThread()
        {
            AnimationThreadActive = false;
        }

        /// <summary>
        /// The setter resizes both lists' backing storage; reading returns the registered count.
        /// </summary>
        public static int ControllerCount
        {
            get { return Controllers.Count; }
            set { 
                Controllers.SetBaseSize(value);
                Keepers.SetBaseSize(value);
            }
        }
        /// <summary>
        /// One pass over every registered controller: pending clone state is imported first, then
        /// bones are updated. Overridden controllers are skipped and, with disposed ones, are not
        /// copied into Keepers, so they leave the list when the two lists swap.
        /// </summary>
        public static void AnimationThread(float SecondsElapsed)
        {
            lock (ControllersLock)
            {               
                int i = 0;

                Keepers.Clear();
                for (; i < Controllers.Count; i++)
                {

                    if (Controllers[i].AnimationThreadOverride)
                    {

                    }
                    else
                    {
                        if (Controllers[i].Clone != null)
                        {
                            Controllers[i].ImportAnimationStateThread();
                        }

                        Controllers[i].BoneUpdateThread(SecondsElapsed);
                        if (!Controllers[i].Disposed) Keepers.Add(Controllers[i]);
                    }
                }

                ExtendableArray<UltimateController> temp = Controllers;
                Controllers = Keepers;
                Keepers = temp;
            }
        }

        /// <summary>
        /// Drops disposed controllers without updating any bones, then nulls the spare list.
        /// </summary>
        internal static void ClearDisposed()
        {
            int i = 0;

            lock (ControllersLock)
            {
                Keepers.ClearAndNull(null);
                for (; i < Controllers.Count; i++)
                {
                    if (!Controllers[i].Disposed)
                    {
                        Keepers.Add(Controllers[i]);
                    }
                }

                ExtendableArray<UltimateController> temp = Controllers;
                Controllers = Keepers;
                Keepers = temp;

                Keepers.ClearAndNull(null);
            }
        }

        #endregion
        #endregion
        #region Animation Update

        /// <summary>
        /// Builds a looping set; it becomes current too when KillForeground is set or no foreground
        /// is running, otherwise it waits behind the foreground set. The old background set is
        /// always pooled.
        /// </summary>
        public void ReplaceBackupAnimationSet(AnimationInfo Info, float MergeInVal, List<AnimationTimeDelegateF> TimeEvent, List<float> EventTime, bool KillForeground, bool RunDuringMerge)
        {
            AnimationSet cur_set = GetAnimationSet(Info, true, MergeInVal, 0f, TimeEvent, EventTime, RunDuringMerge);

            if (KillForeground || CurrentAnimation == BackupAnimation)
            {
                if (CurrentAnimation != BackupAnimation) Recycle(CurrentAnimation);
                CurrentAniSwitch = true;
                CurrentAnimation = cur_set;
            }

            Recycle(BackupAnimation);
            BackupAnimation = cur_set;
        }
        /// <summary>
        /// Returns to the background set and blends into it from the pose last shown.
        /// </summary>
        public void KillForegroundAnis()
        {
            if (CurrentAnimation == BackupAnimation) return;

            Recycle(CurrentAnimation);
            CurrentAniSwitch = true;
            CurrentAnimation = BackupAnimation;
        }
        public void SetCurrentBGAnimationSpeedTweak(float SpeedTweak)
        {
            BackupAnimation.SpeedTweak = SpeedTweak;
        }
        /// <summary>
        /// Starts a non-looping set as current, blending from the pose last shown; a previous
        /// foreground set is pooled, the background set is kept.
        /// </summary>
        public void SetForegroundAnimationSet(AnimationInfo Info, float MergeInVal, float MergeOutVal, List<AnimationTimeDelegateF> TimeEvent, List<float> EventTime, bool RunDuringMerge)
        {   
            AnimationSet cur_set = GetAnimationSet(Info, false, MergeInVal, MergeOutVal, TimeEvent, EventTime, RunDuringMerge);

            CurrentAniSwitch = true;
            if (CurrentAnimation != BackupAnimation) Recycle(CurrentAnimation);            
            CurrentAnimation = cur_set;     
        }

        /// <summary>
        /// Poses the bones directly at the given time with no blending, holding the controller lock
        /// so it cannot interleave with AnimationThread.
        /// </summary>
        public void SetBonesFromAnimation(AnimationInfo Animation, int Time)
        {
            AnimationSet cur_set = GetAnimationSet(Animation, false, 0f, 0f, new List<AnimationTimeDelegateF>(), new List<float>(), false);


            lock (ControllersLock)
            {
                for (int i = 0; i < _collection.AnimatedBones.Length; i++)
                {
                    int index = _collection.AnimatedBones[i];                    

                    if (cur_set.animation.BoneIsNull(index))
                    {
                        _transformations[index].SetAs_Identity();
                        _animated[index] = false;

                        MergeFromTranslations[index].SetValue(0f, 0f, 0f);
                        MergeFromRotations[index].SetAs_Identity();
                        LastTranslations[index].SetValue(0f, 0f, 0f);
                        LastRotations[index].SetAs_Identity();

                        continue;
                    }

                    _animated[index] = true;

                    cur_set.animation.GetBoneTransform(index, Time, BoneAniThreadTempQ, BoneAniThreadTempV);



                    // Both blend arrays are set to this pose, so the next animation blends from
                    // it.
                    MergeFromTranslations[index].SetValue(BoneAniThreadTempV);
                    MergeFromRotations[index].SetValue(BoneAniThreadTempQ);
                    LastTranslations[index].SetValue(BoneAniThreadTempV);
                    LastRotations[index].SetValue(BoneAniThreadTempQ);


                    BoneAniThreadTempM.SetAs_Translation(BoneAniThreadTempV);

                    BoneAniThreadTempQ.GetRotationMatrix(BoneAniThreadTempM2);

                    _transformations[index].SetAs_Multiply(BoneAniThreadTempM2, BoneAniThreadTempM);

                }

                // Hierarchy and skinning matrices are rebuilt at once with zero elapsed time.
                UpdateBoneFrames(0f);
            }

            // The temporary set goes straight to the pre-recycle stage and becomes reusable on the
            // next Animate.
            PreRecycledAnimationSets.Add(cur_set);
        }
        #endregion
        #region Animation Timer

        /// <summary>
        /// Per-tick entry point: time is scaled by GlobalSpeedTweak, sets released during the last
        /// tick become reusable, time and callbacks advance, and bone work runs here only when the
        /// shared pass is not handling this controller.
        /// </summary>
        public void Animate(float SecondsElasped)
        {
            SecondsElasped *= GlobalSpeedTweak;

            // Sets released since the last tick are only handed out again from here on.
            while (PreRecycledAnimationSets.Count > 0)
            {
                RecycledAnimationSets.Add(PreRecycledAnimationSets.RemoveFromTail());
            }

            AnimateCurrentAnimation(SecondsElasped);

            if (!AnimationThreadActive || AnimationThreadOverride)
            {
                BoneUpdateThread(SecondsElasped);
            }
        }
        internal float GlobalSpeedTweak = 1f;
        private ExtendableArray<AnimationSet> LayeredAnimationSets;
        private ExtendableArray<AnimationTimeDelegateF> tempEvents = new ExtendableArray<AnimationTimeDelegateF>(10);
        private ExtendableArray<float> tempTimes = new ExtendableArray<float>(10);
        /// <summary>
        /// Advances the current set and fires its callbacks; events are copied first so callbacks
        /// can change the set's lists during the loop.
        /// </summary>
        private void AnimateCurrentAnimation(float SecondsElasped)
        {

            CurrentAnimation.TimeStep(SecondsElasped);

            tempEvents.Clear();
            tempEvents.AddRange(CurrentAnimation.time_event);
            tempTimes.Clear();
            tempTimes.AddRange(CurrentAnimation.event_time);
            float ani_time = CurrentAnimation.ani_time;

            // Transition process - dump current into previous
            if (CurrentAnimation.Done)
            {
                // When a foreground set finishes it is pooled, its merge-out time becomes the
                // background set's merge-in, the background restarts, and every callback not yet
                // fired runs.
                Recycle(CurrentAnimation);
                float merge_temp = CurrentAnimation.merge_out_time;

                CurrentAnimation = BackupAnimation;
                BackupAnimation.merge_in_time = merge_temp;
                BackupAnimation.Reset();

                for (int i = 0; i < tempEvents.Count; i++)
                {
                    tempEvents[i]();
                }
            }
            else
            {
                if (!CurrentAnimation.looping)
                {
                    // Events are sorted, so this fires each one whose time has passed in order and
                    // removes it from the set so it fires only once, stopping at the first one
                    // still ahead.
                    AnimationSet fired_set = CurrentAnimation;
                    while (tempEvents.Count > 0)
                    {
                        if (ani_time > tempTimes[0])
                        {
                            if (fired_set.time_event.Count > 0)
                            {
                                fired_set.time_event.RemoveAt(0);
                                fired_set.event_time.RemoveAt(0);
                            }
                            tempEvents[0]();
                            tempEvents.RemoveAt(0);
                            tempTimes.RemoveAt(0);
                        }
                        else break;
                    }
                }
                else
                {
                    // Only if no merge otherwise it lasts too long
                    if (!CurrentAnimation.Merging)
                    {
                        // Looping events fire when the time has crossed them since the last tick,
                        // and not while blending.
                        float last_ani_time = CurrentAnimation.last_ani_time;
                        for (int i = 0; i < tempEvents.Count; i++)
                        {
                            if (DoFireEvent(tempTimes[i], true, ani_time, last_ani_time))
                            {
                                tempEvents[i]();
                            }
                        }
                    }
                }          
            }
        }
        /// <summary>
        /// Looping case: fires when last_ani_time &lt; event_time &lt; ani_time, or after a wrap
        /// (ani_time &lt; last_ani_time) when the event lies after the old time or before the new
        /// one. For last 1.8 and now 0.2, events at 1.9 and 0.1 fire, one at 1.0 does not.
        /// </summary>
        private bool DoFireEvent(float event_time, bool looping, float ani_time, float last_ani_time)
        {
            if (!looping)
            {
                return ani_time > event_time;
            }


            if (ani_time > event_time && last_ani_time < event_time)
            {
                return true;
            }
            if (ani_time < last_ani_time && (last_ani_time < event_time || ani_time > event_time))
            {
                return true;
            }

            return false;
        }
        #endregion
        #region Pools

        /// <summary>
        /// Takes a pooled set and sets it up; a set 2.0 long with StartOffset 0.3 and EndOffset 0.5
        /// plays from 0.3 to 1.5, and an end that would fall below the start is clamped to it.
        /// </summary>
        private AnimationSet GetAnimationSet(AnimationInfo Info, bool Looping, float MergeInVal, float MergeOutVal, List<AnimationTimeDelegateF> TimeEvent, List<float> EventTime, bool RunDuringMerge)
        {
            AnimationSet newSet = GetAnimationSet();

            newSet.SetInfo(_collection, Info.Animation, Looping);
            newSet.StartTime = Info.StartOffset;
            newSet.EndTime -= Info.EndOffset;
            if (newSet.EndTime < newSet.StartTime) newSet.EndTime = newSet.StartTime;
            newSet.SpeedTweak = Info.SpeedTweak;

            newSet.merge_in_time = MergeInVal;
            newSet.merge_out_time = MergeOutVal;

            newSet.RunDuringMerge = RunDuringMerge;

            // EventTime is taken as the parallel list of times for TimeEvent and is read whenever
            // TimeEvent is non-null.
            if (TimeEvent != null)
            {
                newSet.time_event.AddRange(TimeEvent);
                newSet.event_time.AddRange(EventTime);

                newSet.SortEvents();
            }

            newSet.TimeStep(0f);

            return newSet;
        }
        private ExtendableArray<AnimationSet> PreRecycledAnimationSets;
        private ExtendableArray<AnimationSet> RecycledAnimationSets;
        /// <summary>
        /// Allocates only when the free pool is empty.
        /// </summary>
        private AnimationSet GetAnimationSet()
        {
            if (RecycledAnimationSets.Count == 0) return new AnimationSet();

            return RecycledAnimationSets.RemoveFromTail();
        }
        /// <summary>
        /// Event lists are cleared at once, but the set only becomes reusable after the next
        /// Animate moves it from the pre-recycle stage.
        /// </summary>
        private void Recycle(AnimationSet Val)
        {
            if (Val == null) return;

            Val.time_event.Clear();
            Val.event_time.Clear();

            PreRecycledAnimationSets.Add(Val);
        }

        #endregion

        /// <summary>
        /// Set being sampled; equal to BackupAnimation when no foreground set is running.
        /// </summary>
        private AnimationSet CurrentAnimation;
        private AnimationSet BackupAnimation;
    }
}
