using SourceCode.BeltaTia.Interfaces;
using System.Configuration;
using System.Linq;
using System.Text;

namespace SourceCode.BeltaTia.Helpers
{
    /// <summary>
    /// Used to simplify file operations without dependencies on cross file or tabular file APIs.
    /// </summary>
    public class FileWrapper : IFileWrapper
    {
        /// <summary>
        /// Removes a file from disk.
        /// <para>
        /// Example: Delete("<see cref="ConfigurationManager.AppSettings"/>(\"fileSystemSecurityConfigFile\")");
        /// </para>
        /// </summary>
        /// <param name="path">Absolute path to the file to remove.</param>
        public void Delete(string path)
        {
            // Passes straight through to File.Delete, which does not throw when the file is
            // absent.
            System.IO.File.Delete(path);
        }

        /// <summary>
        /// Checks if a file exists on disk.
        /// <para>
        /// Example: if (Exists("<see cref="ConfigurationManager.AppSettings"/>(\"fileSystemSecurityConfigFile\")"))
        /// </para>
        /// </summary>
        /// <param name="path">Absolute path to the file to check.</param>
        /// <returns>
        /// Whether the file exists.
        /// </returns>
        public bool Exists(string path)
        {
            // File.Exists returns false instead of throwing on null, empty or inaccessible paths.
            return System.IO.File.Exists(path);
        }

        /// <summary>
        /// Opens a file stream for reading.
        /// <para>
        /// Example: var fs = OpenRead("<see cref="ConfigurationManager.AppSettings"/>(\"fileSystemSecurityConfigFile\")");
        /// </para>
        /// </summary>
        /// <param name="path">Absolute path to the file to open.</param>
        /// <returns>
        /// A new read only <see cref="System.IO.FileStream"/>.
        /// </returns>
        public System.IO.FileStream OpenRead(string path)
        {
            return System.IO.File.OpenRead(path);
        }

        /// <summary>
        /// Streams a file and returns the contents encoded in UTF-8.
        /// <para>
        /// Example: string config = ReadAllText("<see cref="ConfigurationManager.AppSettings"/>(\"fileSystemSecurityConfigFile\")");
        /// </para>
        /// </summary>
        /// <param name="path">Absolute path to the file to open.</param>
        /// <returns>
        /// A string containing the contents of the file.
        /// </returns>
        public string ReadAllText(string path)
        {
            // Without an explicit encoding File.ReadAllText detects a byte order mark and
            // otherwise reads as UTF-8.
            return System.IO.File.ReadAllText(path);
        }

        /// <summary>
        /// Streams a file and returns the contents encoded in the provided encoding.
        /// <para>
        /// Example: string config = ReadAllText("<see cref="ConfigurationManager.AppSettings"/>(\"fileSystemSecurityConfigFile\")");
        /// </para>
        /// </summary>
        /// <param name="path">Absolute path to the file to open.</param>
        /// <param name="encoding">The encoding format.</param>
        /// <returns>
        /// A string containing the contents of the file.
        /// </returns>
        public string ReadAllText(string path, Encoding encoding)
        {
            return System.IO.File.ReadAllText(path, encoding);
        }
    }
}
