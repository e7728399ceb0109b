/*
 * Keeps named Mad3DObject instances in a list whose slot numbers serve as the handles callers
 * hold, with a dictionary from name to slot and a queue of freed slots that InsertObject fills
 * before it grows the list. Reference counts changed through IncrRef and DecrRef decide what
 * GetLoadedObjects and Count report, and what DisposalCheck frees when DisposeRefZero is set.
 * Device loss and reset are passed on to every live entry, and the reset also stores the device
 * and content loader that derived collections use to build objects.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Base3DWrappers;

namespace MadMan3D.Rendering.DeviceManager
{
    class Mad3DCollection
    {
        /// <summary>
        /// A slot becomes null once its object is freed, so every loop over this list has to skip
        /// nulls.
        /// </summary>
        protected List<Mad3DObject> Mad3DList = new List<Mad3DObject>();
        /// <summary>
        /// A repeated name that starts with ClonedObject overwrites its entry in InsertObject, so a
        /// lookup by name finds only the latest slot.
        /// </summary>
        private Dictionary<string,int> LookupSpeedUp = new Dictionary<string,int>();
        /// <summary>
        /// Holds freed slots in the order DisposeIndex queued them; InsertObject takes the first
        /// one before it appends.
        /// </summary>
        private List<int> NullSpots = new List<int>();
        protected GraphicsDevice _device;
        protected BinaryContentLoaderInterface BinaryContentLoader;
        protected string LocalContentDirectory;
        protected string FileExtension = "moj";
        /// <summary>
        /// When false, DisposalCheck frees nothing, and objects stay until Dispose or RemoveAt.
        /// </summary>
        protected bool DisposeRefZero = true;
        /// <summary>
        /// Names that begin with this prefix skip the duplicate-name check in InsertObject.
        /// </summary>
        public const string ClonedObject = "_CE_";

        public Mad3DCollection(string LocalContentDirectory) 
        {
            this.LocalContentDirectory = LocalContentDirectory;
        }

        /// <summary>
        /// Leaves out entries whose count is zero, even though they stay loaded until DisposalCheck
        /// runs.
        /// </summary>
        public List<Mad3DObject> GetLoadedObjects()
        {
            List<Mad3DObject> LoadedObjects = new List<Mad3DObject>();
            foreach (Mad3DObject MadObj in Mad3DList)
            {
                if (MadObj != null && MadObj.RefCount > 0)
                {
                    LoadedObjects.Add(MadObj);
                }
            }
            return LoadedObjects;
        }

        public string GetLocalContentDirectory()
        {
            return LocalContentDirectory;
        }

        public string GetFileExtension ()
        {
            return FileExtension;
        }



        public int GetIndex(ref string Name)
        {
        		if (LookupSpeedUp.ContainsKey(Name) == true)
        		{
        			return LookupSpeedUp[Name];
        		}
        		else
        		{
        			return -1;
        		}
        }



        public void RemoveAt(ref string Name)
        {
            int index = GetIndex(ref Name);
            if (index >= 0) 
            {
                LookupSpeedUp.Remove(Name);
                Mad3DList[index].Dispose();
                Mad3DList[index] = null;
            }
        }



        /// <summary>
        /// Scans the slots rather than the dictionary and returns the first live entry with this
        /// name and a count of zero, or -1 if there is none.
        /// </summary>
        public int GetNoReferenceIndex(string Name)
        {
            for (int i = 0; i < Mad3DList.Count; i++)
            {
                if (Mad3DList[i] != null)
                {
                    if (Mad3DList[i].RefCount == 0)
                    {
                        if (Mad3DList[i].Name == Name)
                        {                        
                            return i;
                        }
                    }
                }
            }
            return -1;
        }


        public bool Contains(ref string Name) 
        {
            int index = GetIndex(ref Name);
            return( (index >= 0) ? true : false );
        }




        /// <summary>
        /// A negative count is reset to zero first, so a single call always leaves the count at one
        /// or more.
        /// </summary>
        public void IncrRef(int index)
        {
            if (Mad3DList[index].RefCount < 0) // could happen if disposed.
            {
                Mad3DList[index].RefCount = 0;
            }
            Mad3DList[index].RefCount += 1;
        }

        /// <summary>
        /// The count is decremented before the check, so it is still negative when the exception is
        /// thrown for more releases than IncrRef calls.
        /// </summary>
        public void DecrRef(int index)
        {
            Mad3DList[index].RefCount -= 1;
            if (Mad3DList[index].RefCount < 0)
            {
                throw new Exception("Collection Manager Logic Error zsuh9");
            }
        }



        public Mad3DObject GetObject(int index)
        {
            return Mad3DList[index];
        }

        /// <summary>
        /// Example: if slots 3 and 7 were freed in that order, the next insert reuses 3, the one
        /// after reuses 7, and only then does the list grow.
        /// </summary>
        protected int InsertObject(Mad3DObject MadObj)
        {
            // Clone objects are already in the lookup table - no big deal clone objects are needed if 
        	// this object is alreday in the lookup table.
            if (MadObj.Name.StartsWith(ClonedObject) == false && LookupSpeedUp.ContainsKey(MadObj.Name))
            {
            		throw new Exception("3D Object Already Exists :" + MadObj.Name);
            }

            if (NullSpots.Count > 0)
            {
                int index = NullSpots[0];
                NullSpots.RemoveAt(0);
                Mad3DList[index] = MadObj;
                LookupSpeedUp[MadObj.Name] = index;
                return index;
            }
            else
            {
                Mad3DList.Add(MadObj);
                LookupSpeedUp[MadObj.Name] = Mad3DList.Count - 1;
                return Mad3DList.Count - 1;
            }
        }


        /// <summary>
        /// Every freed slot is queued for reuse, and any index that pointed to it stops being
        /// valid.
        /// </summary>
        public void DisposalCheck() 
        {
            for (int i = 0; i < Mad3DList.Count; i++)
            {
                if ((DisposeRefZero == true) && (Mad3DList[i] != null)  && (Mad3DList[i].RefCount == 0)) 
                {
                    DisposeIndex(i);
                }
            }
        }


        public void DisposeIndex(int i)
        {
            Mad3DList[i].Dispose();
            LookupSpeedUp.Remove(Mad3DList[i].Name);
            Mad3DList[i] = null;
            NullSpots.Add(i);
        }


        /// <summary>
        /// Counts only referenced objects, so it can be smaller than the slot count; for example,
        /// slots holding A with count 2, null, and B with count 0 give 1.
        /// </summary>
        public int Count
        {
            get 
            {
                int count = 0;
                for (int j = 0; j < Mad3DList.Count; j++)
                {
                    if (Mad3DList[j] != null && Mad3DList[j].RefCount > 0)
                    {
                        count++;
                    }
                }
                return count;
            }
        }





        public void OnDeviceLost() 
        {
            _device = null;
            for (int i = 0; i < Mad3DList.Count; i++)
            {
                if (Mad3DList[i] != null) 
                {
                    Mad3DList[i].OnDeviceLost();
                }
            }
        }


        /// <summary>
        /// Must run before any object is created, because the device and the content loader are
        /// only stored here.
        /// </summary>
        public void OnDeviceReset(GraphicsDevice device, BinaryContentLoaderInterface BinaryContentLoader) 
        {
            this._device = device;
            this.BinaryContentLoader = BinaryContentLoader;
            for (int i = 0; i < Mad3DList.Count; i++)
            {
                if (Mad3DList[i] != null)
                {
                    Mad3DList[i].OnDeviceReset(device);
                }
            }
        }




        public void Dispose() {
            for (int i = 0; i < Mad3DList.Count; i++)
            {
                if (Mad3DList[i] != null)
                {
                    Mad3DList[i].Dispose();
                    Mad3DList[i] = null;
                }
            }
            Mad3DList.Clear();
            LookupSpeedUp.Clear();
            NullSpots.Clear();
        }


        /// <summary>
        /// Joins the directory, the separator, the name, a dot and the extension; for example,
        /// Content, tree and moj give Content/tree.moj when the separator is a slash.
        /// </summary>
        public virtual string GetFileName(ref string ObjectName)
        {
            return string.Format("{0}{3}{1}.{2}",
                                LocalContentDirectory, ObjectName, FileExtension, Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Strips the directory prefix, the separator and the dotted extension from each match; for
        /// example, Content/tree.moj yields tree.
        /// </summary>
        public virtual List<string> GetExistingObjects()
        {
            List<string> Existing = new List<string>();
            string[] files = Directory.GetFiles(LocalContentDirectory);
            for (int i = 0; i < files.Length; i++)
            {
                string file = files[i];
                if (file.EndsWith(FileExtension))
                {
                    // Skipping the directory length plus one character assumes each returned path
                    // begins with LocalContentDirectory exactly as stored, followed by a single
                    // separator.
                    string sub = file.Substring(LocalContentDirectory.Length + 1);
                    sub = sub.Substring(0, sub.Length-(FileExtension.Length + 1));
                    Existing.Add(sub);
                }
            }
            return Existing;
        }

    }





}
