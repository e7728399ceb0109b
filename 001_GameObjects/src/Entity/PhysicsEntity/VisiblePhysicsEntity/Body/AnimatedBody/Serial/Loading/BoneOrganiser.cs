/*
 * Keeps an ordered list of bone names, where a name's position is its bone index, together with a
 * list of BotFrame records. Both lists can be written to and read from a binary stream in the same
 * order. Lookups scan the name list and throw when a name is missing or appears more than once.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using System.IO;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Rendering;
using Utilities;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Serial.Loading
{
    public class BoneOrganiser
    {
        public List<string> boneNames = new List<string>();
        public List<BotFrame> boneFramesList = new List<BotFrame>();

        public BoneOrganiser()
        {
        }

        public int BoneCount
        {
            get
            {
                return boneNames.Count;
            }
        }

        /// <summary>
        /// Scans the whole list instead of stopping at the first match, so a duplicate throws; for
        /// example, names [a, b, a] with lookup "a" throws.
        /// </summary>
        public int getBoneIndex(string name)
        {
            int counter = 0;
            int boneIndex = -1;
            foreach (string eachBoneName in boneNames)
            {
                if (eachBoneName == name)
                {
                    if (boneIndex >= 0) throw new System.Exception("BotSerialize 2 : multiple bone indices");
                    boneIndex = counter;
                }
                counter++;
            }
            if (boneIndex < 0) throw new System.Exception(string.Format("BotSerialize 3 : missing bone : '{0}' ", name));

            return boneIndex;
        }

        public bool boneExists(string name)
        {
            foreach (string eachBoneName in boneNames)
            {
                if (eachBoneName == name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the new name's index. Repeats are rejected, except for the empty string, which
        /// can repeat; getBoneIndex on such a repeated name then throws.
        /// </summary>
        public int addBoneName(string name)
        {
            foreach (string eachBoneName in boneNames)
            {
                if (!(name == "") && eachBoneName == name) throw new System.Exception("BotSerialize 4 : repeated bone");
            }
            boneNames.Add(name);
            return boneNames.Count - 1;
        }

        /// <summary>
        /// Writes the names through SerialUtilities, then an Int32 frame count, then each frame;
        /// the BinaryReader constructor reads the same order.
        /// </summary>
        public void Write(BinaryWriter bwriter)
        {
            SerialUtilities.Write(bwriter, boneNames.ToArray());

            bwriter.Write(boneFramesList.Count);
            for (int i = 0; i < boneFramesList.Count; i++)
            {
                boneFramesList[i].Write(bwriter);
            }
        }
        public BoneOrganiser(BinaryReader breader)
        {
            boneNames = new List<string>(SerialUtilities.ReadStringArray(breader));

            boneFramesList = new List<BotFrame>();
            int count = breader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                boneFramesList.Add(new BotFrame(breader));
            }
        }


        /// <summary>
        /// Copies both sequences into new lists, so later changes to the sources don't reach this
        /// object.
        /// </summary>
        public BoneOrganiser(IEnumerable<string> BoneNames, IEnumerable<BotFrame> BoneFrames)
        {
            boneNames = new List<string>(BoneNames);
            boneFramesList = new List<BotFrame>(BoneFrames);
        }
    }
}
