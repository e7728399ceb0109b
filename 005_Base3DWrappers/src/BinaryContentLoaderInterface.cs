using System.IO;

namespace Base3DWrappers
{
    /// <summary>
    /// Handles the loading of our Binary FileFormat
    /// </summary>
    public interface BinaryContentLoaderInterface
    {
        /// <summary>
        /// Returns a reader over the file's bytes.
        /// </summary>
        BinaryReader LoadContent(string filename);
        string RootDirectory { get; }
        T Load<T>(string filename);
        /// <summary>
        /// Lets a caller check a file before loading it.
        /// </summary>
        bool FileIsValid(string Filename);
        bool MeshByteLoad { get; }
    }
}
