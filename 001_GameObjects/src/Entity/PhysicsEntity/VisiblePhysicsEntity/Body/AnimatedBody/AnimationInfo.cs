/*
 * Describes one animation to play: the animation's name, start and end offsets, and a speed
 * multiplier. Write stores the name, StartOffset, EndOffset and SpeedTweak in that order, and the
 * BinaryReader constructor reads them back in the same order. Equality compares all four values.
 * The name comparison goes through EntityNameStruct, so it looks only at the lower-cased Name and
 * ignores SubPath.
 */
using System;
using System.IO;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody
{
    public class AnimationInfo
    {
        internal const Boolean DefaultKillFG = true;

        public EntityNameStruct Animation;

        private Boolean isValid = false;

        public Single StartOffset;
        public Single EndOffset;

        public Single SpeedTweak = 1;

        public AnimationInfo()
        {
            // The default instance has an empty name, and EntityNameStruct.IsValid returns false
            // for a null or empty name.
            Animation = new EntityNameStruct("", null);
        }

        /// <summary>
        /// Builds a new instance on every read, so a caller can change the result without affecting
        /// other users of Empty.
        /// </summary>
        public static AnimationInfo Empty
        {
            get
            {
                return new AnimationInfo();
            }
        }

        public AnimationInfo(EntityNameStruct Animation, Single StartOffset = 0, Single EndOffset = 0, Single SpeedTweak = 1)
        {
            this.Animation = Animation;
            this.StartOffset = StartOffset;
            this.EndOffset = EndOffset;
            this.SpeedTweak = SpeedTweak;
        }

        public void Write(BinaryWriter bwriter)
        {
            Animation.Write(bwriter);
            bwriter.Write(StartOffset);
            bwriter.Write(EndOffset);
            bwriter.Write(SpeedTweak);
        }

        public AnimationInfo(GameInstance GameInstance, BinaryReader breader)
        {
            Animation = new EntityNameStruct(breader);
            StartOffset = breader.ReadSingle();
            EndOffset = breader.ReadSingle();
            SpeedTweak = breader.ReadSingle();

            IsValid(GameInstance);
        }

        /// <summary>
        /// Returns true at once when the cached flag is set. Otherwise it calls
        /// EntityNameStruct.IsValid for the Animation item type, which resolves the file name and
        /// checks it through the content loader.
        /// </summary>
        public Boolean IsValid(GameInstance GameInstance)
        {
            if (isValid)
                return true;
            return Animation.IsValid(GameInstance, GameItemTypes.Animation);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is AnimationInfo && ((AnimationInfo)obj).Animation == this.Animation &&
                ((AnimationInfo)obj).EndOffset == this.EndOffset && ((AnimationInfo)obj).SpeedTweak == this.SpeedTweak &&
                ((AnimationInfo)obj).StartOffset == this.StartOffset;
        }

        /// <summary>
        /// Two null references compare equal and a single null compares unequal. The casts to
        /// Object keep the null checks from calling this operator again.
        /// </summary>
        public static Boolean operator ==(AnimationInfo value1, AnimationInfo value2)
        {
            if ((Object)value1 == null || (Object)value2 == null)
            {
                if ((Object)value1 == null && (Object)value2 == null)
                {
                    return true;
                }
                return false;
            }
            return value1.Equals(value2);
        }
        /// <summary>
        /// Gives the negation of operator ==, including the null cases.
        /// </summary>
        public static Boolean operator !=(AnimationInfo value1, AnimationInfo value2)
        {
            if ((Object)value1 == null || (Object)value2 == null)
            {
                if ((Object)value1 == null && (Object)value2 == null)
                {
                    return false;
                }
                return true;
            }
            return !value1.Equals(value2);
        }
    }
}
