using System;

namespace SourceCode.Common.KPZip
{
    /// <summary>
    /// Turns a file path into a zip entry name: relative to a base folder, with "/" between
    /// folders.
    /// </summary>
    internal class KPZipNameTransform
    {
        private bool relativePath;
        private string baseFolder;

        /// <summary>
        /// Creates a name transform.
        /// </summary>
        /// <param name="relativePath">Names under the base folder lose the base folder.</param>
        /// <param name="baseFolder">The folder names are made relative to.</param>
        public KPZipNameTransform(bool relativePath, string baseFolder)
        {
            this.relativePath = relativePath;
            this.baseFolder = baseFolder;
        }

        /// <summary>
        /// Transforms a file path into an entry name.
        /// </summary>
        /// <param name="name">File path</param>
        /// <returns>The entry name</returns>
        public string TransformFile(string name)
        {
            if (name == null)
            {
                return string.Empty;
            }

            string result = name.Replace('\\', '/');
            if (relativePath && !string.IsNullOrEmpty(baseFolder))
            {
                string folder = baseFolder.Replace('\\', '/').TrimEnd('/') + "/";
                if (result.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                {
                    result = result.Substring(folder.Length);
                }
            }

            return result.TrimStart('/');
        }
    }
}
