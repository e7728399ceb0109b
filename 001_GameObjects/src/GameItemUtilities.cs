/*
 * Maps game item types to folders and file extensions under the content directory, lists the items
 * and subfolders found there, and defines a sort key for drawable meshes. A type's folder is the
 * content directory, a fixed content folder, the type's name and then an optional sub path. The
 * listing methods strip that base path off again, so their results are relative to the type's
 * folder. While CreateMissingDirs is set, each listing method creates its folder before
 * enumerating, so a missing folder gives an empty list rather than a directory-not-found error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Utilities;

namespace GameObjects
{
    public class AlphaMeshClass : IComparable
    {
        public GameObjects.Entity.GameObject GameObject;
        public float dist;

        public AlphaMeshClass(GameObjects.Entity.GameObject GameObject, float dist)
        {
            this.GameObject = GameObject;
            this.dist = dist;
        }

        /// <summary>
        /// Negated so sorting is descending by dist: 5, 2 and 9 sort to 9, 5, 2; comparing to a
        /// different type throws at the cast.
        /// </summary>
        public int CompareTo(object obj)
        {
            return -dist.CompareTo(((AlphaMeshClass)obj).dist);
        }
    }

    public static class GameFileUtilities
    {
        public static bool CreateMissingDirs = true;

        public static string GetItemDirectory(string SubPath, GameItemTypes Type, GameInstance GameInstance)
        {
            string contentPath = Path.Combine(GameInstance.ContentDirectory, "MojiWorldContent");
            string path = Path.Combine(contentPath, Type.ToString());
            if (string.IsNullOrEmpty(SubPath) == false)
            {
                path = Path.Combine(path, SubPath);
            }
            return path;
        }

        public static List<string> GetSubPaths(string SubPath, GameItemTypes Type, GameInstance GameInstance)
        {
            List<string> RetList = new List<string>();
            string path = GetItemDirectory(SubPath, Type, GameInstance);
            if (CreateMissingDirs) Directory.CreateDirectory(path);
            string[] folders = Directory.GetDirectories(path);
            foreach (string folder in folders)
            {
                // Removes the base path and its separator; for example, a base ending in Sound and
                // the folder Sound/Effects give Effects.
                string tsubpath = folder.Substring(path.Length + 1);
                if (string.IsNullOrEmpty(SubPath) == false)
                {
                    tsubpath = Path.Combine(SubPath, tsubpath);
                }
                RetList.Add(tsubpath);
                // Depth-first, so each folder appears directly before all of its own descendants,
                // each relative to the type folder.
                foreach (string str in GetSubPaths(tsubpath, Type, GameInstance))
                {
                    RetList.Add(str);
                }
            }
            return RetList;
        }

        public static List<string> GetItems(string SubPath, GameItemTypes Type, GameInstance GameInstance)
        {
            List<string> RetList = new List<string>();
            string path = GetItemDirectory(SubPath, Type, GameInstance);
            if (CreateMissingDirs) Directory.CreateDirectory(path);
            string[] foldersandfiles = Directory.GetFiles(path);
            foreach (string fileorfolder in foldersandfiles)
            {
                // The extension is matched without its dot, so this only checks the final letters.
                if (fileorfolder.EndsWith(GetItemExtension(Type)))
                {
                    string temp = fileorfolder.Substring(path.Length + 1);
                    // Drops four characters, the dot plus a three-letter extension; for example,
                    // Boom.wav becomes Boom. Every extension returned below has three letters.
                    temp = temp.Remove(temp.Length - 4);
                    RetList.Add(temp);
                }
            }
            return RetList;
        }

        public static List<EntityNameStruct> GetItemsRecursive(GameItemTypes Type, GameInstance GameInstance)
        {
            return GetItemsRecursive(Type, "", GameInstance);
        }

        public static List<EntityNameStruct> GetItemsRecursive(GameItemTypes Type, string SubPath, GameInstance GameInstance)
        {
            List<EntityNameStruct> RetList = new List<EntityNameStruct>();
            SubGetItemsRecursive(SubPath, Type, GameInstance, RetList);
            return RetList;
        }

        /// <summary>
        /// Collects files in this folder first, then recurses into subfolders, skipping any whose
        /// name starts with a dot. At the root SubPath is empty, and Path.Combine then returns the
        /// folder name alone.
        /// </summary>
        static void SubGetItemsRecursive(string SubPath, GameItemTypes Type, GameInstance GameInstance, List<EntityNameStruct> retList)
        {
            string path = GetItemDirectory(SubPath, Type, GameInstance);
            if (CreateMissingDirs) Directory.CreateDirectory(path);
            string[] entities = Directory.GetFiles(path);
            foreach (string entity in entities)
            {
                if (entity.EndsWith(GetItemExtension(Type)))
                {
                    string temp = entity.Substring(path.Length + 1);
                    temp = temp.Remove(temp.Length - 4);
                    retList.Add(new EntityNameStruct(temp, SubPath));
                }
            }

            string[] folders = Directory.GetDirectories(path);
            foreach (string folder in folders)
            {
                string temp = folder.Substring(path.Length + 1);
                if (temp.StartsWith(".") == false)
                {
                    SubGetItemsRecursive(Path.Combine(SubPath, temp), Type, GameInstance, retList);
                }
            }
        }

        /// <summary>
        /// Any type not listed here throws, including when called from the listing methods.
        /// </summary>
        public static string GetItemExtension(GameItemTypes Type)
        {
            switch (Type)
            {
                case GameItemTypes.RigidBody:
                    return "rmi";
                case GameItemTypes.AnimatedBody:
                    return "ami";
                case GameItemTypes.ParticleMachine:
                    return "pmi";
                case GameItemTypes.Animation:
                    return "ani";
                case GameItemTypes.Font:
                    return "mof";
                case GameItemTypes.Collection:
                    return "mcl";
                case GameItemTypes.Sound:
                    return "wav";
                case GameItemTypes.Level:
                    return "mlv";
                case GameItemTypes.AvatarCollection:
                    return "mac";
                default:
                    throw new Exception("Unknown Moji Item : " + Type.ToString());
            }
        }

        /// <summary>
        /// Full path to one item's file, built from its sub path, name and type extension.
        /// </summary>
        public static string GetItemFileName(EntityNameStruct EntityName, GameItemTypes Type, GameInstance GameInstance)
        {
            return Path.Combine(GetItemDirectory(EntityName.SubPath, Type, GameInstance), EntityName.Name + "." + GetItemExtension(Type));
        }
    }
}
