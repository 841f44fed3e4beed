/*
 * Keeps each identifier's stream as a file in one folder under the temporary path, and
 * CreateStream is OpenStream with Create, which empties any stored file.
 */
using System;
using System.IO;

namespace SourceCode.Designer.ComponentModel.Serialization
{
    /// <summary>
    /// Keeps each stream as a file named by its identifier in the designer's folder under the
    /// machine's temporary path.
    /// </summary>
    public class StreamProvider : IStreamProvider
    {
        private readonly string _folder;

        public StreamProvider()
        {
            _folder = Path.Combine(Path.GetTempPath(), "SourceCode.Designer.Solutions");
        }

        public Stream OpenStream(string id, FileMode mode)
        {
            string path = GetPath(id);
            // Open on a missing file gives null, not an exception; the other modes create the
            // file.
            if (mode == FileMode.Open && !File.Exists(path))
                return null;

            // FileStream does not create missing folders, so the folder is made first on every
            // open.
            Directory.CreateDirectory(_folder);
            return new FileStream(path, mode, FileAccess.ReadWrite);
        }

        public Stream CreateStream(string id)
        {
            return OpenStream(id, FileMode.Create);
        }

        private string GetPath(string id)
        {
            // A null, empty or blank identifier throws.
            if (string.IsNullOrWhiteSpace(id))
                throw new ArgumentOutOfRangeException("id");

            return Path.Combine(_folder, id);
        }
    }
}
