/*
 * Stores text files in the machine-scoped isolated storage of this assembly. Writing, deleting and
 * reading are allowed only for extensions listed as supported, which is SVG alone. Each operation
 * opens and disposes its own store handle, so the only state kept is the fixed extension and MIME
 * tables. Text goes in through a StreamWriter and comes back out as raw bytes.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using SourceCode.BeltaTia.Interfaces;
using SourceCode.BeltaTia.Properties;

namespace SourceCode.BeltaTia
{
    internal class IsolatedFileStore : IIsolatedFileStore
    {
        /// <summary>
        /// Keys are upper-case extensions without the dot, matching how GetMimeType and
        /// CheckExtension normalize file names.
        /// </summary>
        private Dictionary<string, string> _fileMimeTypes;
        private readonly string[] SupportedFileFormat = new[] { "SVG" };

        public IsolatedFileStore()
        {
            _fileMimeTypes = new Dictionary<string, string>
            {
                {"SVG", "image/svg+xml"}
            };
        }

        public string GetMimeType(string filename)
        {
            var file = new FileInfo(filename);
            // For example, "icon.svg" gives "SVG" and maps to "image/svg+xml". No extension check
            // runs here, so an unlisted extension makes the dictionary indexer throw
            // KeyNotFoundException.
            string ext = file.Extension.Replace(".", "").ToUpper();
            return _fileMimeTypes[ext];
        }

        /// <summary>
        /// The extension is not checked here, so any file name gets an answer.
        /// </summary>
        public bool FileExists(string filename)
        {
            using (IsolatedStorageFile storage = GetStorage())
            {
                return storage.FileExists(filename);
            }
        }

        public void Write(string filename, string content)
        {
            CheckExtension(filename);

            using (IsolatedStorageFile storage = GetStorage())
            {
                // CreateFile replaces any existing file of the same name.
                using (var stream = storage.CreateFile(filename))
                {
                    // The StreamWriter uses its default UTF-8 encoding, and disposing it flushes
                    // the text before the stream closes.
                    using (var sw = new StreamWriter(stream))
                    {
                        sw.Write(content);
                    }
                }
            }
        }

        public void Write(string filename, byte[] content)
        {
            // Byte content is rejected; only the string overload writes files.
            throw new System.NotSupportedException();
        }

        public void Delete(string filename)
        {
            CheckExtension(filename);

            using (IsolatedStorageFile storage = GetStorage())
            {
                storage.DeleteFile(filename);
            }
        }

        public byte[] GetContent(string filename)
        {
            CheckExtension(filename);

            using (IsolatedStorageFile storage = GetStorage())
            {
                using (var stream = storage.OpenFile(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (BinaryReader reader = new BinaryReader(stream))
                    {
                        // The whole file is read in one call, sized by the stream length.
                        byte[] content = reader.ReadBytes((int)reader.BaseStream.Length);
                        return content;
                    }
                }
            }
        }

        private void CheckExtension(string filename)
        {
            // Upper-casing makes the check case-insensitive. For example, "a.Svg" passes, while
            // "a.png" throws InvalidOperationException naming "png". A name without an extension
            // yields an empty string and also fails.
            var file = new FileInfo(filename);
            string ext = file.Extension.Replace(".", "").ToUpper();

            if (!SupportedFileFormat.Contains(ext))
            {
                throw new System.InvalidOperationException(string.Format(Properties.Exceptions.IsolatedStorage_FileFormatNotSupported, ext.ToLower()));
            }
        }

        private IsolatedStorageFile GetStorage()
        {
            // Machine scope means files are shared by all users running this assembly rather than
            // kept per user.
            return IsolatedStorageFile.GetMachineStoreForAssembly();
        }
    }
}
