/*
 * Represents one keyframe of a bone track: a start and end time, a rotation quaternion and a
 * translation. The BinaryReader constructor and Write share the order rotation, translation, start
 * time, end time. CompareTo sorts keyframes by start time, PrepCreation snapshots the current
 * values before NeoAnimation.CalculateRelative rewrites them, and ValueImplied tests whether a
 * keyframe can be dropped because interpolating its neighbours reproduces it.
 */
#region Using

using System.IO;
using Base3DWrappers;
using Utilities;

#endregion

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure
{
    public class NeoKeyFrame : System.IComparable
    {
        public float StartTime, EndTime;
        /// <summary>
        /// Start times closer than this count as equal in CompareTo.
        /// </summary>
        public static float SmallTime = 0.001f;
        public QuaternionClass NeoRotation = new QuaternionClass();
        public Vector3Class NeoTranslation = Vector3Class.Create();

        /// <summary>
        /// Largest error, both as translation distance and as quaternion difference length, that
        /// ValueImplied still accepts.
        /// </summary>
        const float ImpliedTransformThreshold = 0.0001f;

        public QuaternionClass Creation_Rotation = null;
        public Vector3Class Creation_Translation = null;

        /// <summary>
        /// Builds the rotation from X, Y and Z angles combined in that order into one matrix and
        /// then a quaternion, overwriting the shared AnimateThread scratch matrices; start and end
        /// times both take the given time.
        /// </summary>
        internal NeoKeyFrame(float time, Vector3Class rotation, Vector3Class translation)
        {
            StartTime = time;
            EndTime = time;

            GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_RotationX(rotation.X);
            GlobalTempValues.AnimateThread.TempMatrix_2.SetAs_RotationY(rotation.Y);
            GlobalTempValues.AnimateThread.TempMatrix_3.SetAs_RotationZ(rotation.Z);

            GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_Multiply(GlobalTempValues.AnimateThread.TempMatrix_1, GlobalTempValues.AnimateThread.TempMatrix_2, GlobalTempValues.AnimateThread.TempMatrix_3);
            NeoRotation.SetAs_RotationMatrix(GlobalTempValues.AnimateThread.TempMatrix_1);

            NeoTranslation.SetValue(translation);
        }

        public NeoKeyFrame(BinaryReader breader)
        {
            const bool LoadBCSCompatibility = false;

            if (!LoadBCSCompatibility)
            {
                SerialUtilities.ReadQuaternion(breader, NeoRotation);
                SerialUtilities.ReadVector3(breader, NeoTranslation);
                StartTime = breader.ReadSingle();
                EndTime = breader.ReadSingle();
            }
            else
            {
                MatrixClass mat_temp = SerialUtilities.ReadMatrix(breader);
                mat_temp.GetTranslation(NeoTranslation);
                mat_temp.RemoveTranslation();

                NeoRotation.SetAs_RotationMatrix(mat_temp);

                StartTime = breader.ReadSingle();
                EndTime = breader.ReadSingle();

                SerialUtilities.ReadVector3(breader);
                SerialUtilities.ReadVector3(breader);
            }
        }

        public void Write(BinaryWriter bwriter)
        {
            SerialUtilities.Write(bwriter, NeoRotation);
            SerialUtilities.Write(bwriter, NeoTranslation);

            bwriter.Write(StartTime);
            bwriter.Write(EndTime);
        }

        public MatrixClass Rotation
        {
            get
            {
                throw new System.Exception("Shouldn't be here 0sd98u09");
            }
        }

        public MatrixClass Translation
        {
            get
            {
                throw new System.Exception("Shouldn't be here 0sd98u09");
            }
        }

        public int CompareTo(object obj)
        {
            NeoKeyFrame temp = (NeoKeyFrame)obj;
            // Keys whose start times differ by more than SmallTime order by start time; closer
            // keys throw, so sorting a track holding keys at 1.0000 and 1.0005 fails.
            if (System.Math.Abs(StartTime - temp.StartTime) > SmallTime)
            {
                if (StartTime < temp.StartTime)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                throw new System.Exception("BotSerialize 26 : should 2 key frames have the same time?");
            }
        }

        public bool ValueEquals(NeoKeyFrame keyFrame)
        {
            return NeoRotation == keyFrame.NeoRotation && NeoTranslation == keyFrame.NeoTranslation;
        }

        /// <summary>
        /// Stores new objects built from the current rotation and translation;
        /// NeoAnimation.CalculateRelative calls this before overwriting them.
        /// </summary>
        public void PrepCreation()
        {
            Creation_Rotation = new QuaternionClass(NeoRotation);
            Creation_Translation = Vector3Class.Create(NeoTranslation);
        }

        /// <summary>
        /// Compares this keyframe with the value interpolated between pre's end and post's start,
        /// where t is its fraction of that gap: pre.EndTime 1, post.StartTime 3 and StartTime 2
        /// give t = 0.5. Translation is checked first, and a failure there returns false without
        /// the rotation check.
        /// </summary>
        public bool ValueImplied(NeoKeyFrame pre, NeoKeyFrame post)
        {
            //
            //  lerp
            //

            float t = (StartTime - pre.EndTime) / (post.StartTime - pre.EndTime);    // this is my % of the way between pre & post
            float distThreshold = ImpliedTransformThreshold;
            float angleThreshold = ImpliedTransformThreshold;                         // in radians

            Vector3Class transTemp = Vector3Class.Create();

            transTemp.SetAs_Lerp(pre.NeoTranslation, post.NeoTranslation, t);       // this is the expected, if this frame is skipped
            transTemp.SetAs_Subtract(transTemp, NeoTranslation);                      // now it holds the error

            float checkTrans = 0;
            Vector3Class.Length(transTemp, out checkTrans);

            if (checkTrans > distThreshold)
            {
                return false;
            }

            //
            //  slerp
            //

            QuaternionClass rotTemp = new QuaternionClass();

            rotTemp.SetAs_SLerp(pre.NeoRotation, post.NeoRotation, t);           // this is the expected, if skipped
            rotTemp.SetAs_Subtract(rotTemp, NeoRotation);                         // now it holds the error

            // The rotation error is the Euclidean length of the quaternion difference, taken as
            // the square root of its squared length.
            QuaternionClass.LengthSq(rotTemp, out checkTrans);
            checkTrans = FloatMath.Sqrt(checkTrans);

            if (checkTrans > angleThreshold)
            {
                return false;
            }

            // if both are below the threshold, implied is true
            return true;
        }
    }
}
