/*
 * Holds an item's name and optional sub-path, both lower-cased on assignment, and resolves them to
 * a game file through GameFileUtilities. Two instances are equal when their Names match; SubPath
 * plays no part in ==, Equals or GetHashCode. Write emits the name, then a flag, then the sub-path
 * only when one is present. The BinaryReader constructor reads the same layout back.
 */
using System;
using System.IO;

namespace GameObjects
{
    public class EntityNameStruct
    {
        private String _Name = null;
        private String _SubPath = null;

        public String Name
        {
            set
            {
                // Null is kept as null, because calling ToLower on a null reference would throw.
                if (value == null)
                {
                    _Name = null;
                }
                else
                {
                    _Name = value.ToLower();
                }
            }
            get
            {
                return _Name;
            }
        }

        public String SubPath
        {
            set
            {
                if (value == null)
                {
                    _SubPath = null;
                }
                else
                {
                    _SubPath = value.ToLower();
                }
            }
            get
            {
                return _SubPath;
            }
        }

        public EntityNameStruct() { }

        public EntityNameStruct(String Name, String SubPath = null)
        {
            SetValue(Name, SubPath);
        }

        public void SetValue(EntityNameStruct ENS)
        {
            Name = ENS.Name;
            SubPath = ENS.SubPath;
        }

        /// <summary>
        /// Assigns through the properties, so the constructors and both SetValue overloads
        /// lower-case their input.
        /// </summary>
        public void SetValue(String Name, String SubPath)
        {
            this.Name = Name;
            this.SubPath = SubPath;
        }

        public EntityNameStruct(BinaryReader breader)
        {
            Name = breader.ReadString();
            // An empty name read back becomes null, which reverses Write turning a null name into
            // an empty string.
            if (Name == "")
                Name = null;
            if (breader.ReadBoolean())
                SubPath = breader.ReadString();
            else
                SubPath = null;
        }

        public void Write(BinaryWriter bwriter)
        {
            if (Name == null)
            {
                Name = "";
            }
            bwriter.Write(Name);
            // An empty sub-path is written as absent, so it reads back as null.
            if (String.IsNullOrEmpty(SubPath))
            {
                bwriter.Write(false);
            }
            else
            {
                bwriter.Write(true);
                bwriter.Write(SubPath);
            }
        }

        public static Boolean operator ==(EntityNameStruct value1, EntityNameStruct value2)
        {
            if ((Object)value1 == null || (Object)value2 == null)
            {
                if ((Object)value1 == null && (Object)value2 == null)
                {
                    return true;
                }
                return false;
            }
            // The casts to Object keep the null checks from calling this operator again.
            return value1.Equals(value2);
        }
        public static Boolean operator !=(EntityNameStruct value1, EntityNameStruct value2)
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

        public override bool Equals(object obj)
        {
            return obj is EntityNameStruct && ((EntityNameStruct)obj).Name == this.Name;
        }

        public override int GetHashCode()
        {
            // Hashes Name only, consistent with Equals, so instances that differ only in SubPath
            // count as the same key.
            return Name == null ? 0 : Name.GetHashCode();
        }

        public String GetString()
        {
            if (this.SubPath == null)
            {
                if (this.Name == null)
                {
                    return "";
                }
                return this.Name;
            }
            // Example: SubPath "props" with Name "crate" yields props\crate; with no SubPath the
            // result is just crate.
            return this.SubPath + @"\" + this.Name;
        }

        public Boolean IsValid(GameInstance GameInstance, GameItemTypes ItemType)
        {
            // A null or empty name fails before any file lookup is made.
            if (String.IsNullOrEmpty(Name))
                return false;
            return GameInstance.BinaryContentLoader.FileIsValid(GameFileUtilities.GetItemFileName(this, ItemType, GameInstance));
        }

        public String GetFile(GameInstance GameInstance, GameItemTypes ItemType)
        {
            return GameFileUtilities.GetItemFileName(this, ItemType, GameInstance);
        }
    }
}
