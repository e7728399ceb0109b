/*
 * Turns one bone of an animated bug so that it faces the nearest bubble. Each Animate call scans
 * the BubbleCollection for the closest enabled bubble with positive mass and expresses the
 * direction to it in the body's own frame. It then converts that direction into clamped,
 * rate-limited horizontal and vertical angles, which are written into the bone rotation array
 * obtained from InitExtraBoneRotations. With no eligible bubble, it picks one of six fixed
 * directions at random and keeps it for five seconds. The bone index depends on the body's
 * animation name.
 */
using System;
using Base3DWrappers;
using GameObjects;
using GameObjects.Entity;
using MadMan3DPhysics;
using Utilities;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;


namespace GameObjectCollections.CharacterController
{
    public class LookerBug:BaseCollection
    {
        private const int BodyBone_Normal = 6;
        private const int BodyBone_Bee = 14;
        private const int BodyBone_Bee_Looker = 16;

        /// <summary>
        /// Node 0 is the body added in the constructor.
        /// </summary>
        private GameAnimatedBody AniBody { get { return CollectionNodes[0].AsAnimatedBody; } }

        private BubbleCollection Bubbles;
        private int BodyBone = -1;
        /// <summary>
        /// Rotation slots returned by InitExtraBoneRotations; only the BodyBone entry is written
        /// here.
        /// </summary>
        private Vector3Class[] BoneRotations;
        private Vector3Class LookVector = Vector3Class.Create();

        /// <summary>
        /// Counts down to the next random idle direction. Because it starts at 0, the first frame
        /// with no bubble picks a direction at once.
        /// </summary>
        private float UpdateNullLookTimer; 
        private int NullLookIndex;

        public LookerBug(GameInstance GameInstance, GameAnimatedBody AniBody, BubbleCollection Bubbles) : base(GameInstance)
        {
            AddObject(AniBody);
            this.Bubbles = Bubbles;
            
            BoneRotations = AniBody.InitExtraBoneRotations();

            // Initialize BodyBone
            string animationName = AniBody.ItemName.Name;
            // A name inherited by the body takes precedence when valid for an animated body, so a
            // body inheriting from bug_bee gets the bee bone.
            if (AniBody.InheritedItemName.IsValid(GameInstance, GameItemTypes.AnimatedBody))
                animationName = AniBody.InheritedItemName.Name;

            // Case-insensitive match: bug_bee uses bone 14, bee_looker uses 16, and anything else
            // uses 6.
            if (animationName.ToLower() == "bug_bee")
                BodyBone = BodyBone_Bee;
            else if (animationName.ToLower() == "bee_looker")
                BodyBone = BodyBone_Bee_Looker;
            else
                BodyBone = BodyBone_Normal;
        }

        public override CollectionTypes CollectionType
        {
            get { return CollectionTypes.LookerBug; }
        }

        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);

            Bubble closestBubble = null;
            float closetDistanceSq = float.MaxValue;
            // Squared distances are enough to pick the nearest bubble; disabled bubbles and those
            // with zero or negative mass are skipped.
            for (int x = 0; x < Bubbles.BubbleCount; x++)
            {
                Bubble bubble = Bubbles.GetBubble(x);
                if (!bubble.BubbleBody.Enabled)
                    continue;
                if (bubble.BubbleBody.Mass <= 0f)
                    continue;
                float dsq;
                Vector3Class.DistanceSq(AniBody.Position, bubble.BubbleBody.Position, out dsq);
                if (dsq < closetDistanceSq)
                {
                    closetDistanceSq = dsq;
                    closestBubble = bubble;
                }
            }
            if (closestBubble == null)
            {
                UpdateNullLookTimer -= SecondsElapsed;
                if (UpdateNullLookTimer < 0)
                {
                    UpdateNullLookTimer = 5f;
                    // Every 5 s a new index is drawn from the six idle directions. These are used
                    // as local directions directly, without the inverse rotation applied in the
                    // other branch.
                    NullLookIndex = GlobalTempValues.Random.Next(NullLookDirections.Length);
                }
                LookVector.SetValue(NullLookDirections[NullLookIndex]);
                // Idle directions are not unit length (for example, (1, 1, 1) has length about
                // 1.73), so the vector is normalized here.
                LookVector.Normalize();
            }
            else
            {

                LookVector.SetAs_Subtract(closestBubble.BubbleBody.Position, AniBody.Position);
                LookVector.Normalize();

                AniBody.PhysicsBody.GetRotation(tempM);
                // The inverse body rotation turns the world direction into the body's local frame,
                // so the angles below are relative to the body's facing.
                tempM.Invert();

                LookVector.SetAs_TransformNormal(LookVector, tempM);
            }

            float h_rot = FindH_Rot();
            float v_rot = FindV_Rot();
            // The horizontal angle goes into X and the vertical angle into Z of the bone rotation.
            tempV.SetValue(h_rot, 0, v_rot);
            BoneRotations[BodyBone].SetValue(tempV);
            
        }

        private static Vector3Class[] NullLookDirections = new Vector3Class[] { 
            Vector3Class.Create(1, 0, 0), 
            Vector3Class.Create(1, 1, 0), 
            Vector3Class.Create(1, 0, 1), 
            Vector3Class.Create(1, 0, -1), 
            Vector3Class.Create(1, 1, 1), 
            Vector3Class.Create(1, 1, -1)
        };

        private float h_rot_last;
        /// <summary>
        /// Angles below PI/2 are capped at 0.3, and angles above 3PI/4 are wrapped by 2PI and
        /// floored at -0.3; for example, 6.0 becomes 6.0 - 6.283 = -0.283. Angles in between keep
        /// the last value. The result then moves at most MaxAngleStep per call, so going from 0 to
        /// 0.3 takes 24 calls.
        /// </summary>
        private float FindH_Rot()
        {
            float h_rot = Rotation.Horizantal_Rotation(LookVector);
            if (h_rot < 1f * FloatMath.PI / 2f)
                h_rot = Math.Min(h_rot, 0.3f);
            else if (h_rot > 3d * FloatMath.PI / 4d)
            {
                h_rot -= 2f * FloatMath.PI;
                h_rot = Math.Max(h_rot, -0.3f);
            }
            else
                h_rot = h_rot_last;

            if (Math.Abs(h_rot - h_rot_last) > MaxAngleStep)
                h_rot = h_rot_last + Math.Sign(h_rot - h_rot_last) * MaxAngleStep;

            h_rot_last = h_rot;
            return h_rot;
        }

        private float v_rot_last;
        /// <summary>
        /// Same scheme as FindH_Rot with a wider limit of plus or minus 1. tempV is passed to
        /// Vertical_Rotation and is overwritten by Animate after this returns.
        /// </summary>
        private float FindV_Rot()
        {
            float v_rot = Rotation.Vertical_Rotation(LookVector, tempV);
            if (v_rot < 1f * FloatMath.PI / 2f)
                v_rot = Math.Min(v_rot, 1f);
            else if (v_rot > 3d * FloatMath.PI / 4d)
            {
                v_rot -= 2f * FloatMath.PI;
                v_rot = Math.Max(v_rot, -1f);
            }
            else
                v_rot = v_rot_last;

            if (Math.Abs(v_rot - v_rot_last) > MaxAngleStep)
                v_rot = v_rot_last + Math.Sign(v_rot - v_rot_last) * MaxAngleStep;

            v_rot_last = v_rot;
            return v_rot;
        }

        /// <summary>
        /// The step is applied per call and not scaled by SecondsElapsed, so the turning speed
        /// follows the frame rate.
        /// </summary>
        private float MaxAngleStep = 0.0125f;
    }
}
