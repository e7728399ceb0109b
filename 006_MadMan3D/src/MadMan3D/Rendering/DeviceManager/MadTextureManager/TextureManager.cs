/*
 * Loads and tracks textures in the inherited object collection, which hands out integer IDs. Files
 * sit in one subfolder per TextureTypes value under LocalContentDirectory, and FileExtension
 * decides which files count. Standard, cube, video and fur textures come through
 * BinaryContentLoader by a path without its extension, while render targets are built on the
 * current device. Each create call needs a device and returns the index from InsertObject. A fur
 * texture is a run of numbered layer files, found by probing a listing of the Fur folder that the
 * constructor caches. DisposalCheck frees entries whose reference count is zero unless a keep list
 * names them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base3DWrappers;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Video = Stubs.Media.Video;
using Microsoft.Xna.Framework;
using System.IO;
using Utilities;

namespace MadMan3D.Rendering.DeviceManager.MadTextureManager
{
    //A Class to track textures.

    /// <summary>
    /// Not thread safe!!
    /// </summary>
    internal class TextureManager : Mad3DCollection
    {
        #region Public

        /// <summary>
        /// The enum names double as subfolder names, because paths are built from Type.ToString().
        /// </summary>
        public enum TextureTypes { Standard = 0, Fur = 1, Cube = 2, RenderTarget = 3, Video = 4 }
        /// <summary>
        /// Full paths from one Directory.GetFiles pass over the Fur folder; files added later are
        /// not seen until InitFurFiles runs again.
        /// </summary>
        private List<string> FurFileInfo;

        public TextureManager(string dir, bool TexturesFromFolder)
            : base(dir)
        {
            // The extension only affects which files match; it is not stored with the path.
            if (TexturesFromFolder)
            {
                FileExtension = "dds";
            }
            else
            {
                FileExtension = "xnb";
            }

            // Runs after FileExtension is set; a missing Fur folder makes Directory.GetFiles throw
            // here.
            InitFurFiles();
        }

        public MadTexture this[int index]
        {
            get
            {
                return (MadTexture)GetObject(index);
            }
        }

        /// <summary>
        /// Both base members throw, because a texture's folder depends on its type; use the
        /// overloads that take TextureTypes.
        /// </summary>
        public override string GetFileName(ref string ObjectName)
        {
            throw new Exception("Invalid Call");
        }

        public override List<string> GetExistingObjects()
        {
            throw new Exception("Invalid Call");
        }

        //this is easier than checking file extensions all the time in all functions.
        public string GetFileName(ref string ObjectName, TextureTypes Type)
        {
            // Example: LocalContentDirectory "Content", Type Fur, ObjectName "grass_01", extension
            // "xnb" gives "Content/Fur/grass_01.xnb" (with the platform separator). The fur probes
            // need this exact form to match entries in FurFileInfo.
            string d = Path.Combine(LocalContentDirectory, Type.ToString());
            return string.Format("{0}{3}{1}.{2}", d, ObjectName, FileExtension, Path.DirectorySeparatorChar);
        }

        public List<string> GetExistingObjects(TextureTypes Type)
        {
            List<string> _Return = new List<string>();

            string searchDir = Path.Combine(LocalContentDirectory, Type.ToString());

            foreach (string fileName in Directory.GetFiles(searchDir))
            {
                if (fileName.EndsWith(FileExtension))
                {
                    // Adds one to the length to skip the separator after the folder, then removes
                    // the dot and extension, leaving the bare name.
                    string name = fileName.Substring(searchDir.Length + 1);
                    name = name.Substring(0, name.Length - (FileExtension.Length + 1));

                    // Fur layers fold into one base name: "grass_00", "grass_01" and "grass_007"
                    // all give "grass", listed once. Files with no "_0" in the name are left out,
                    // and the cut falls at the first "_0".
                    if (Type == TextureTypes.Fur)
                    {
                        if (name.Contains("_0"))
                        {
                            int i = name.IndexOf("_0");
                            name = name.Substring(0, i);
                            if (_Return.Contains(name) == false)
                            {
                                _Return.Add(name);
                            }
                        }
                    }
                    else
                    {
                        _Return.Add(name);
                    }
                }
            }
            return _Return;
        }

        #region Create functions

        /// <summary>
        /// The ref parameter is changed in place, so the caller's image_file loses its last four
        /// characters.
        /// </summary>
        public int CreateTexture(ref string name, ref string image_file, TextureTypes TextureType, bool LoadFromFile)
        {
            if (_device == null) { throw new DeviceLostException(); }
            MadTexture Mad_Texture;
            Texture2D DX_Texture = null;
            // LoadFromFile=true always throws before anything is loaded or inserted.
            if (LoadFromFile)
            {
                throw new NotSupportedException();
            }
            else
            {
                #region XNA code
                // Drops four characters, which fits any three-letter extension plus its dot
                // (".dds" or ".xnb"); a name shorter than four characters throws.
                image_file = image_file.Substring(0, image_file.Length - 4);//remove '.dds'
                DX_Texture = BinaryContentLoader.Load<Texture2D>(image_file);
                #endregion
            }
            Mad_Texture = new MadTexture(name, DX_Texture, TextureType);
            return InsertObject(Mad_Texture);
        }

        public int CreateVideoTexture(ref string name, ref string video_file, bool LoadFromFile)
        {
            if (_device == null) { throw new DeviceLostException(); }
            MadVideoTexture Mad_Texture;
            Video Video_Texture = null;
            if (LoadFromFile)
            {
                throw new NotSupportedException();
            }
            else
            {
                video_file = video_file.Substring(0, video_file.Length - 4);//remove the extension
                Video_Texture = BinaryContentLoader.Load<Video>(video_file);
            }
            Mad_Texture = new MadVideoTexture(name, Video_Texture);
            return InsertObject(Mad_Texture);
        }

        /// <summary>
        /// Render targets are created on the stored device, not loaded from content.
        /// </summary>
        public int CreateRenderTarget(ref string Name, int Width, int Height, int MipLevels,
            SurfaceFormat Format, MultiSampleType MultiSampleType, int MultiSampleQuality)
        {
            if (_device == null) { throw new DeviceLostException(); }
            MadRenderTarget Mad_RenderTarget;
            Mad_RenderTarget = new MadRenderTarget(_device, Name, Width, Height, MipLevels, Format,
                MultiSampleType, MultiSampleQuality);
            return InsertObject(Mad_RenderTarget);
        }

        public int CreateCubeTexture(ref string name, ref string image_file, bool LoadFromFile)
        {
            if (_device == null) { throw new DeviceLostException(); }
            MadTexture Mad_Texture;
            TextureCube DX_Texture = null;
            if (LoadFromFile)
            {
                throw new NotSupportedException();
            }
            else
            {
                image_file = image_file.Substring(0, image_file.Length - 4);//remove '.dds'
                DX_Texture = BinaryContentLoader.Load<TextureCube>(image_file);
            }
            Mad_Texture = new MadTexture(name, DX_Texture, TextureTypes.Cube);
            return InsertObject(Mad_Texture);
        }

        /// <summary>
        /// Replaces the texture held by an existing entry; the ID must refer to a MadTexture entry
        /// or the cast throws.
        /// </summary>
        public void SetRenderTargetTexture(int RenderTargetTextureID, Texture2D texture2D)
        {
            ((MadTexture)GetObject(RenderTargetTextureID)).Texture = texture2D;
        }

        /// <summary>
        /// The entry must be a MadRenderTarget; any other kind throws InvalidCastException.
        /// </summary>
        public void Resize(int TextureID, GraphicsDevice GraphicsDevice, int Width, int Height)
        {
            ((MadRenderTarget)this[TextureID]).Resize(Width, Height);
        }


        public void InitFurFiles()
        {
            string searchDir = Path.Combine(LocalContentDirectory, TextureTypes.Fur.ToString());
            FurFileInfo = new List<string>(Directory.GetFiles(searchDir));

        }
        #region Fur
        /// <summary>
        /// Layers load in index order from 0 and stop at the first index with no file, so a gap in
        /// numbering ends the run. If index 0 has no file, the fur is inserted with an empty
        /// texture array.
        /// </summary>
        public int CreateFurTexture(ref string FurName, int MipLevels, TextureTypes TextureType, bool LoadFromFile)
        {
            if (_device == null) { throw new DeviceLostException(); }
            //Load each fur texture.

            List<Texture> TempArray = new List<Texture>();
            string image_file;
            int i = 0;
            while (true)
            {
                // Tries four paddings, shortest first, and the first match wins. For three-digit
                // files, i=0 matches "grass_000" on the third try and i=10 matches "grass_010" on
                // the second.
                image_file = string.Format("{0}_{1}", FurName, i);
                image_file = GetFileName(ref image_file, TextureTypes.Fur);
                if (FurFileInfo.Contains(image_file) == false)
                {
                    image_file = string.Format("{0}_0{1}", FurName, i);
                    image_file = GetFileName(ref image_file, TextureTypes.Fur);

                    if (FurFileInfo.Contains(image_file) == false)
                    {
                        image_file = string.Format("{0}_00{1}", FurName, i);
                        image_file = GetFileName(ref image_file, TextureTypes.Fur);
                        if (FurFileInfo.Contains(image_file) == false)
                        {
                            image_file = string.Format("{0}_000{1}", FurName, i);
                            image_file = GetFileName(ref image_file, TextureTypes.Fur);
                            if (FurFileInfo.Contains(image_file) == false)
                            {
                                break;
                            }
                        }
                    }
                }

                if (LoadFromFile)
                {
                    throw new NotSupportedException();
                }
                else
                {
                    // image_file now holds the full path from GetFileName, so four characters are
                    // cut to drop the dot and extension before loading.
                    image_file = image_file.Substring(0, image_file.Length - 4);//remove '.dds'
                    TempArray.Add(BinaryContentLoader.Load<Texture2D>(image_file));
                }
                i++;
            }
            return InsertObject(new MadFurTexture(FurName, TempArray.ToArray()));
        }

        #endregion

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Each pass checks every slot, and the inherited DisposeRefZero flag must be true for
        /// anything to be freed.
        /// </summary>
        public void DisposalCheck(List<string> Keep_S, List<string> Keep_F, List<string> Keep_C)
        {
            for (int i = 0; i < Mad3DList.Count; i++)
            {
                if (DisposeRefZero == true)
                {
                    if (Mad3DList[i] != null)
                    {
                        if (Mad3DList[i].RefCount == 0)
                        {
                            bool dispose = true;
                            // Every non-null entry is cast to MadTexture to read its type. Keep
                            // lists match by name within a type: Standard, Fur and Cube each have
                            // their own list.
                            switch (((MadTexture)Mad3DList[i]).TextureType)
                            {
                                case TextureTypes.Cube:
                                    if (Keep_C.Contains(Mad3DList[i].Name))
                                    {
                                        dispose = false;
                                    }
                                    break;
                                case TextureTypes.Fur:
                                    if (Keep_F.Contains(Mad3DList[i].Name))
                                    {
                                        dispose = false;
                                    }
                                    break;
                                case TextureTypes.Standard:
                                    if (Keep_S.Contains(Mad3DList[i].Name))
                                    {
                                        dispose = false;
                                    }
                                    break;
                                // Render targets and video textures are never kept, so any with a
                                // zero reference count is disposed.
                                case TextureTypes.RenderTarget:
                                    break;
                                case TextureTypes.Video:
                                    break;
                                // A type missing from the switch throws, which stops the pass
                                // partway.
                                default:
                                    throw new Exception("Texture Dispose error oi8dy987");
                            }
                            if (dispose)
                            {
                                // DisposeIndex frees the slot by index; the loop keeps going with
                                // the next index.
                                DisposeIndex(i);
                            }
                        }
                    }
                }
            }
        }


        #endregion

        #region Furs

        /// <summary>
        /// Probes the cached listing the same way CreateFurTexture does, without loading anything.
        /// </summary>
        public string[] GetFurFileNames(ref string FurName)
        {
            //fur textures can have different resolutions!
            List<string> NameList = new List<string>();
            string image_file;
            int i = 0;
            while (true)
            {
                image_file = string.Format("{0}_{1}", FurName, i);
                image_file = GetFileName(ref image_file, TextureTypes.Fur);
                if (FurFileInfo.Contains(image_file) == false)
                {
                    image_file = string.Format("{0}_0{1}", FurName, i);
                    image_file = GetFileName(ref image_file, TextureTypes.Fur);

                    if (FurFileInfo.Contains(image_file) == false)
                    {
                        image_file = string.Format("{0}_00{1}", FurName, i);
                        image_file = GetFileName(ref image_file, TextureTypes.Fur);
                        if (FurFileInfo.Contains(image_file) == false)
                        {
                            image_file = string.Format("{0}_000{1}", FurName, i);
                            image_file = GetFileName(ref image_file, TextureTypes.Fur);
                            if (FurFileInfo.Contains(image_file) == false)
                            {
                                break;
                            }
                        }
                    }
                }
                // Stores full paths with their extension, in layer order, so index i is layer i.
                NameList.Add(image_file);
                i++;
            }
            return NameList.ToArray();
        }

        #endregion

        #endregion
    }
}
