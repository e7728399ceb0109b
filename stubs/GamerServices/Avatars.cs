// Stands in for Xbox Live's avatars: AvatarDescription, AvatarRenderer (keeps its matrices and
// lights and draws nothing), AvatarExpression, AvatarAnimation and AvatarAnimationPreset
// (steps its time and gives an identity transform for each bone).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class AvatarDescription
    {
        private AvatarDescription(byte[] description)
        {
            Description = description;
        }

        /// <summary>
        /// The packed description, 1021 bytes as on the console; random bytes for a random avatar.
        /// </summary>
        public byte[] Description { get; private set; }

        public static AvatarDescription CreateRandom()
        {
            byte[] description = new byte[1021];
            Random.Shared.NextBytes(description);
            return new AvatarDescription(description);
        }
    }

    public struct AvatarExpression
    {
    }

    public enum AvatarAnimationPreset
    {
        Celebrate = 0,
    }

    public class AvatarAnimation
    {
        /// <summary>
        /// The number of bones in an avatar skeleton.
        /// </summary>
        public const int BoneCount = 71;

        private readonly ReadOnlyCollection<Matrix> boneTransforms;

        public AvatarAnimation(AvatarAnimationPreset animationPreset)
        {
            Matrix[] bones = new Matrix[BoneCount];
            for (int i = 0; i < bones.Length; i++)
            {
                bones[i] = Matrix.Identity;
            }
            boneTransforms = new ReadOnlyCollection<Matrix>(bones);
        }

        public TimeSpan CurrentPosition { get; private set; }

        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return boneTransforms; }
        }

        /// <summary>
        /// The stand-in has no key frames, so the clip has no end to loop at.
        /// </summary>
        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            CurrentPosition += elapsedAnimationTime;
        }
    }

    public class AvatarRenderer : IDisposable
    {
        private bool disposed;

        public AvatarRenderer(AvatarDescription avatarDescription, bool useLoadingEffect)
        {
        }

        public Matrix World { get; set; }

        public Matrix View { get; set; }

        public Matrix Projection { get; set; }

        public Vector3 AmbientLightColor { get; set; }

        public Vector3 LightColor { get; set; }

        public Vector3 LightDirection { get; set; }

        /// <summary>
        /// There is nothing to load, so a renderer is ready until it is disposed.
        /// </summary>
        public bool IsLoaded
        {
            get { return !disposed; }
        }

        /// <summary>
        /// No avatar model is available here, so nothing is drawn.
        /// </summary>
        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}
