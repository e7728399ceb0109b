// Stands in for XNA's StorageDevice and StorageContainer (3.1 synchronous form) over a real
// folder: <user's data folder>/SavedGames/<container name>.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        private readonly string root = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
            "SavedGames");

        internal StorageDevice()
        {
        }

        /// <summary>
        /// True while the folder for saved games is there or can be made.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                try
                {
                    Directory.CreateDirectory(root);
                    return true;
                }
                catch (IOException)
                {
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
            }
        }

        public StorageContainer OpenContainer(string titleName)
        {
            string path = Path.Combine(root, titleName);
            Directory.CreateDirectory(path);
            return new StorageContainer(path);
        }
    }

    public class StorageContainer : IDisposable
    {
        internal StorageContainer(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        /// <summary>
        /// Files are written straight into the folder, so there is nothing left to commit.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
