using System.IO;

namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// Class with helper/utility methods wrapping system.io file methods.
    /// </summary>
    public class FileHelper : IFileHelper
    {
        /// <inheritdoc/>
        public string ReadAllText(string path)
        {
            // The encoding is detected from a byte order mark, with UTF-8 as the default.
            return File.ReadAllText(path);
        }

        /// <inheritdoc/>
        public void WriteAllText(string path, string contents)
        {
            // Overwrites any existing file and writes UTF-8 without a byte order mark.
            File.WriteAllText(path, contents);
        }

        /// <inheritdoc/>
        public bool Exists(string path)
        {
            return File.Exists(path);
        }
    }
}
