/*
 * Serves game content from one packed file that sits beside the content folder. The constructor
 * wraps the given ContentManager, records the packed file path, moves the root into the MadContent
 * subfolder, reads the packed index and a preloaded prefix of data, and then builds a map from
 * texture names to language variants. LoadContent hands out BinaryReaders, either over the
 * preloaded bytes or, for entries past that prefix, over one shared buffer refilled from disk.
 * Load<T> first swaps in a language-specific texture name, then loads through MyContentManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Content;
using Base3DWrappers;

namespace ZombieFighter
{
    public class SuperBinaryContentLoaderPartial : BinaryContentLoaderInterface
    {
        /// <summary>
        /// Sets how much packed data stays in memory; each style selects one of three data-end
        /// offsets stored in the file header.
        /// </summary>
        public enum LoadStyles
        { 
            GeneralOnly,
            GeneralAndAnimation,
            All
        }
        LoadStyles LoadStyle; 
        

        Dictionary<string, string> LanguageTextureMap = new Dictionary<string, string>();

        public SuperBinaryContentLoaderPartial(ContentManager ContentManager, string ISOlanguage, LoadStyles LoadStyle)
        {
            this.LoadStyle = LoadStyle;

            //Setup the custom content manager
            ContentManagerStack.Add(new MyContentManager(ContentManager));
            // Built from the original root before MadContent is appended to it, so the packed file
            // lies beside the MadContent folder, not inside it.
            ContentFile = Path.Combine(ContentManagerStack[0].RootDirectory, "MadContent.moj");
            ContentManagerStack[0].RootDirectory = Path.Combine(ContentManagerStack[0].RootDirectory, "MadContent");

            // Runs after the root change, because index paths are prefixed with the MadContent
            // root and all lookups compare against that form.
            LoadContentIntoMemory();
            FindLanguageTextures(ISOlanguage);
        }

        string ContentFile;
        List<ContentManager> ContentManagerStack = new List<ContentManager>();


        /// <summary>
        /// Bytes of data kept in memory; entries whose offset is at or beyond this value are read
        /// from disk each time they are requested.
        /// </summary>
        int LoadedBytesEnd;
        long DataStartPosition;
        List<string> LoadedFiles = new List<string>();
        List<int> LoadedFileIndices = new List<int>();
        List<int> LoadedFilesLengths = new List<int>();
        byte[] LoadedFilesData;
        /// <summary>
        /// Scratch buffer sized to the largest on-disk entry; each on-disk LoadContent overwrites
        /// it, so a reader returned earlier for such an entry then sees the new bytes.
        /// </summary>
        byte[] VariableData;
        
        public bool MeshByteLoad
        {
            get { return true; }
        }


        void LoadContentIntoMemory()
        {
            FileStream Fs = File.Open(ContentFile, FileMode.Open, FileAccess.Read);
            BinaryReader br = new BinaryReader(Fs);

            // Layout: an entry count; for each entry a BinaryReader string path, an int offset
            // from the data start and an int length; three ints for the style ends; then the data.
            int Temp = br.ReadInt32();
            for (int i = 0; i < Temp; i++)
            {
                // Backslashes become the platform separator, the root is prepended and the result
                // is lowercased, matching how FileIsValid and LoadContent normalise names.
                LoadedFiles.Add(Path.Combine(ContentManagerStack[0].RootDirectory, br.ReadString().Replace('\\', Path.DirectorySeparatorChar)).ToLower());
                LoadedFileIndices.Add(br.ReadInt32());
                LoadedFilesLengths.Add(br.ReadInt32());
            }

            int GeneralOnlyEnd = br.ReadInt32();
            int GeneralAndAnimationEnd = br.ReadInt32();
            int AllEnd = br.ReadInt32();

            switch (LoadStyle)
            { 
                case LoadStyles.GeneralOnly:            LoadedBytesEnd = GeneralOnlyEnd; break;
                case LoadStyles.GeneralAndAnimation:    LoadedBytesEnd = GeneralAndAnimationEnd; break;
                case LoadStyles.All:                    LoadedBytesEnd = AllEnd; break;
                default:
                    throw new NotImplementedException();
            }

            // Stored offsets are relative to this position, the first byte after the header.
            DataStartPosition = Fs.Position;
            LoadedFilesData = br.ReadBytes(LoadedBytesEnd);
            Fs.Close();

            int MaxVariableBytes = 0;
            for (int i = 0; i < LoadedFiles.Count; i++)
            {
                // Example: with LoadedBytesEnd 1000 and entries at 1200 (length 300) and 1500
                // (length 500), VariableData gets 500 bytes; if no entry lies past the end, it
                // gets 0 bytes.
                if (LoadedFileIndices[i] >= LoadedBytesEnd)
                {
                    if (LoadedFilesLengths[i] > MaxVariableBytes)
                    {
                        MaxVariableBytes = LoadedFilesLengths[i];
                    }
                }
            }

            VariableData = new byte[MaxVariableBytes];
        }

        /// <summary>
        /// Accepts, in order: a packed name, a packed name with "_switchendian" appended, any name
        /// ending in ".wav", or a file on disk; a packed match needs the same root-prefixed form as
        /// the index.
        /// </summary>
        public bool FileIsValid(string Filename)
        {
            Filename = Filename.ToLower().Replace('\\', Path.DirectorySeparatorChar);

            if (LoadedFiles.Contains(Filename))
                return true;

            if (LoadedFiles.Contains(Filename + "_switchendian"))
                return true;

            if (Filename.EndsWith(".wav"))
                return true;

            if (File.Exists(Filename))
                return true;

            return false;
        }

        /// <summary>
        /// Reads forward through BaseArray from StartPosition; Read copies count bytes and advances
        /// by count.
        /// </summary>
        public class MyMemoryStream : Stream
        {
            int CurrentPosition;
            int EndPosition;
            byte[] BaseArray;

            public MyMemoryStream(byte[] BaseArray, int StartPosition, int Length)
            {
                CurrentPosition = StartPosition;
                EndPosition = StartPosition + Length;
                this.BaseArray = BaseArray;
            }


            public override bool CanRead
            {
                get { return true; }
            }

            public override bool CanSeek
            {
                get { throw new Exception("The method or operation is not implemented."); }
            }

            public override bool CanWrite
            {
                get { throw new Exception("The method or operation is not implemented."); }
            }

            public override void Flush()
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public override long Length
            {
                get { throw new Exception("The method or operation is not implemented."); }
            }

            public override long Position
            {
                get
                {
                    throw new Exception("The method or operation is not implemented.");
                }
                set
                {
                    throw new Exception("The method or operation is not implemented.");
                }
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                Array.Copy(BaseArray, CurrentPosition, buffer, offset, count);
                CurrentPosition += count;

                return count;
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public override void SetLength(long value)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                throw new Exception("The method or operation is not implemented.");
            }

        }

        /// <summary>
        /// Preloaded entries get a reader straight over LoadedFilesData; any other entry is copied
        /// from disk into VariableData first.
        /// </summary>
        public BinaryReader LoadContent(string filename)
        {
            MyMemoryStream ms = null;

            int Index = LoadedFiles.IndexOf(filename.ToLower().Replace('\\', Path.DirectorySeparatorChar));
            if (Index < 0)
			{
				// There is no "_switchendian" or loose-file fallback here, unlike FileIsValid.
				throw new Exception("Missing File : " + filename);
			}
			
            int StartIndex = LoadedFileIndices[Index];
            int Length = LoadedFilesLengths[Index];

            if (StartIndex < LoadedBytesEnd)
            {
                ms = new MyMemoryStream(LoadedFilesData, StartIndex, Length);
                return new BinaryReader(ms);
            }
            else
            {
                FileStream Fs = File.Open(ContentFile, FileMode.Open, FileAccess.Read);
                // Adds DataStartPosition because stored offsets count from the data start, not
                // from the file start.
                Fs.Position = DataStartPosition + StartIndex;
                Fs.Read(VariableData, 0, Length);
                Fs.Close();

                ms = new MyMemoryStream(VariableData, 0, Length);
                return new BinaryReader(ms);
            }
        }

        public string RootDirectory
        {
            get { return ContentManagerStack[0].RootDirectory; }
        }

        /// <summary>
        /// Maps a base texture path to its language variant: with ISOlanguage "FR", a file
        /// "logo_fr.xnb" maps the key ending "logo" to the value ending "logo_fr", after its last
        /// four characters are dropped. Keys are lowercased full paths under Textures/Standard.
        /// </summary>
        void FindLanguageTextures(string ISOlanguage)
        {
            LanguageTextureMap.Clear();

            string TextureDirectory = Path.Combine(ContentManagerStack[0].RootDirectory, "Textures", "Standard");

            string Ext = "_" + ISOlanguage.ToLower();

            //Search the directory looking for files that match the ISO language code
            foreach (string FullFilenameRead in Directory.GetFiles(TextureDirectory))
            {
                // A path shorter than eight characters ends the whole scan (break), not just that
                // file.
                if (FullFilenameRead.Length < 8)
                {
                    break;
                }

                string FullFilename = FullFilenameRead.Substring(0, FullFilenameRead.Length - 4).ToLower();

                if (FullFilename.EndsWith(Ext))
                {
                    string ShortFilename = FullFilename.Substring(0, FullFilename.Length - Ext.Length);
                    LanguageTextureMap[ShortFilename.ToLower()] = FullFilename.ToLower();
                }
            }
        }

        public T Load<T>(string filename)
        {
            filename = filename.ToLower();

            // Only a name given as the same lowercased full root path is redirected to its
            // language variant; other names pass through unchanged.
            if (LanguageTextureMap.ContainsKey(filename.ToLower()))
            {
                filename = LanguageTextureMap[filename];
            }

            try
            {
                return ContentManagerStack[0].Load<T>(filename);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

    }

    /// <summary>
    /// Calls ReadAsset directly instead of the base Load, which in XNA keeps a cache of loaded
    /// assets, so each Load of the same name reads the asset again.
    /// </summary>
    public class MyContentManager : ContentManager
    {
        public MyContentManager(ContentManager BaseManager)
            : base(BaseManager.ServiceProvider, BaseManager.RootDirectory)
        { }

        public override T Load<T>(string assetName)
        {
            return ReadAsset<T>(assetName, null);
        }
    }
}
