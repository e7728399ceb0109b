/*
 * Reads a text animation file into a NeoAnimation. ParseAnimation opens the file and walks a
 * nested block layout: a bot_animation header, braces, then one bone block per bone, each holding
 * data blocks of keyframes. It then closes the file and builds the result. Every read goes through
 * GetUnpaddedLine on the single shared StreamReader, so the private parse methods only work
 * between OpenFile and CloseFile. Bone names become indices through the supplied BoneOrganiser,
 * and bones it does not know are read past but dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Rendering;
using Base3DWrappers;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Serial.Loading
{
    public class NeoParser
    {
        private string _name;
        private string _path;

        private NeoAnimation _result;


        /// <summary>
        /// Reader used by every parse step; OpenFile sets it and CloseFile resets it to null.
        /// </summary>
        private StreamReader _sr;

        /// <summary>
        /// Filled by ParseAnimationBone and never cleared, so a second ParseAnimation on the same
        /// instance adds to the bones from the first.
        /// </summary>
        public List<NeoBone> Bones = new List<NeoBone>();


        public NeoParser(string name, string path)
        {
            _name = name;
            _path = path;
        }

        /// <summary>
        /// Null until ParseAnimation has run to its end.
        /// </summary>
        public NeoAnimation Result
        {
            get { return this._result; }
        }

        public void Parse(
            BoneOrganiser bone_organiser, BotFrame[] FrameHierarchy)
        {
            this.ParseAnimation(bone_organiser, FrameHierarchy);
        }



        /// <summary>
        /// The file is read and closed before the NeoAnimation is built, so the later steps work
        /// only on the collected Bones list. The bone count passed on is the organiser's
        /// boneFramesList count, not the number of bones actually parsed.
        /// </summary>
        public void ParseAnimation(
            BoneOrganiser bone_organiser, BotFrame[] FrameHierarchy)
        {
            string name = this._name;

            this.OpenFile(this._path);
            this.ParseAnimationContents(bone_organiser);
            this.CloseFile();

            this._result = new NeoAnimation(
                name, this.Bones.ToArray(), bone_organiser.boneFramesList.Count);

            // CalculateRelative runs before the Optimise loop, so each bone is optimised on
            // whatever CalculateRelative produced.
            this._result.CalculateRelative(FrameHierarchy);

            for (int i = 0; i < this._result.Bones.Length; i++)
            {
                // The null check skips empty entries in the result's Bones array.
                if (this._result.Bones[i] != null)
                {
                    this._result.Bones[i].Optimise();
                }
            }
        }

        /// <summary>
        /// A file whose first line is not bot_animation, or whose next line is not an opening
        /// brace, returns with no bones and no error. Inside the braces each line reading exactly
        /// bone starts a bone block. The first other line must be the closing brace or an exception
        /// is thrown, which also happens at end of file because GetUnpaddedLine then gives an empty
        /// string.
        /// </summary>
        private void ParseAnimationContents(BoneOrganiser bone_organiser)
        {
            string str = "";
            str = GetUnpaddedLine();

            if (str == "bot_animation")
            {
                str = this.GetUnpaddedLine();

                if (str == "{")
                {
                    str = this.GetUnpaddedLine();

                    while (str == "bone")
                    {
                        ParseAnimationBone(bone_organiser);
                        str = GetUnpaddedLine();
                    }

                    if (str != "}")
                        throw new Exception("BotSerialize 5 : bad");
                }
            }
        }

        /// <summary>
        /// Expects an opening bracket line, then the bone name line, then any lines up to a closing
        /// bracket. A line reading data starts a keyframe block and other lines are skipped. If the
        /// first line is not the bracket, the method returns having consumed only that line.
        /// </summary>
        private void ParseAnimationBone(BoneOrganiser bone_organiser)
        {
            string str = "";
            str = GetUnpaddedLine();

            if (str != "[") return;
            
            str = GetUnpaddedLine();

            // -1 marks a bone the organiser does not know; its block is still read so the reader
            // ends up after it.
            int bone_idx = -1;
            if (bone_organiser.boneExists(str))
            {
                bone_idx = bone_organiser.getBoneIndex(str);
            }

            List<NeoKeyFrame> key_frames = new List<NeoKeyFrame>();

            // The loop also stops on an empty string, which GetUnpaddedLine returns at end of file
            // and for a blank line, so a blank line ends the block too.
            while (str != "]" && str != "")
            {
                str = GetUnpaddedLine();

                if (str == "data")
                {
                    // Each data block appends to the same list, so several blocks in one bone give
                    // one combined keyframe list.
                    key_frames = ParseAnimationData(key_frames);
                }
            }

            // add only if bone is used in skinning
            if (bone_idx < 0) return; 

            NeoBone neo_bone = new NeoBone(bone_idx, key_frames);
            this.Bones.Add(neo_bone);
        }

        private List<NeoKeyFrame> ParseAnimationData(List<NeoKeyFrame> keyFrames)
        {
            char[] splits = { ' ' };
            string str = "";
            string[] splitLine = null;
            float time = 0;
            float x = 0, y = 0, z = 0;
            float position_x = 0, position_y = 0, position_z = 0;

            try
            {
                str = GetUnpaddedLine();
                if (str == "(")
                {
                    str = GetUnpaddedLine();

                    while (str != ")" && str != "")
                    {
                        // Splitting on a single space means two spaces between numbers yield an
                        // empty token, which changes the count and fails the check.
                        splitLine = str.Split(splits);
                        if (splitLine.Length != 1)
                        {
                            // Data is not time
                            throw new Exception(String.Format("BotSerialize 9 : time fail"));
                        }

                        try
                        {
                            // Invariant number format, so the decimal separator must be a dot
                            // whatever the machine's culture.
                            time = float.Parse(splitLine[0], NumberFormatInfo.InvariantInfo);
                        }
                        catch (Exception e)
                        {
                            throw new Exception(String.Format(
                                "BotSerialize 10 : time exception: " + str + "\n" + e.Message));
                        }

                        str = GetUnpaddedLine();
                        splitLine = str.Split(splits);
                        if (splitLine.Length != 3)
                        {
                            throw new Exception(String.Format("BotSerialize 11 : rotation fail"));
                        }
                        else
                        {
                            try
                            {
                                x = float.Parse(splitLine[0], NumberFormatInfo.InvariantInfo);
                                y = float.Parse(splitLine[1], NumberFormatInfo.InvariantInfo);
                                z = float.Parse(splitLine[2], NumberFormatInfo.InvariantInfo);
                            }
                            catch (Exception e)
                            {
                                throw new Exception(String.Format(
                                    "BotSerialize 12 : time exception:\n" + e.Message));
                            }
                        }

                        str = GetUnpaddedLine();
                        splitLine = str.Split(splits);
                        if (splitLine.Length != 3)
                        {
                            throw new Exception(String.Format("BotSerialize 13 : translation fail"));
                        }
                        else
                        {
                            try
                            {
                                position_x = float.Parse(splitLine[0], NumberFormatInfo.InvariantInfo);
                                position_y = float.Parse(splitLine[1], NumberFormatInfo.InvariantInfo);
                                position_z = float.Parse(splitLine[2], NumberFormatInfo.InvariantInfo);
                            }
                            catch (Exception e)
                            {
                                throw new Exception(String.Format(
                                    "BotSerialize 14 : time exception:\n" + e.Message));
                            }
                        }

                        Vector3Class rotation = Vector3Class.Create(x, y, z);
                        Vector3Class translation = Vector3Class.Create(position_x, position_y, position_z);
                        NeoKeyFrame keyFrame = new NeoKeyFrame(time, rotation, translation);
                        keyFrames.Add(keyFrame);

                        str = GetUnpaddedLine();
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure inside, including the numbered ones above, is wrapped again here,
                // so the final message carries this prefix followed by the inner message.
                throw new Exception(String.Format("BotSerialize 15 : exception:\n" + e.Message));
            }
            return keyFrames;
        }

        private void OpenFile(string path)
        {
            this._sr = File.OpenText(path);
        }

        private void CloseFile()
        {
            if (this._sr != null)
            {
                this._sr.Close();
                this._sr = null;
            }
        }

        /// <summary>
        /// Returns the next line with leading spaces removed; tabs and trailing spaces are kept, so
        /// a keyword followed by a space will not match.
        /// </summary>
        private string GetUnpaddedLine()
        {
            try
            {
                string trimmed = this._sr.ReadLine();
                while (trimmed.StartsWith(" "))
                {
                    trimmed = trimmed.Substring(1);
                }

                return trimmed;
            }
            catch{}

            // At end of file ReadLine returns null and StartsWith then throws, which the catch
            // turns into this empty string; any other read error lands here too.
            return "";
        }
    }
}
