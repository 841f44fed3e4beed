using System;

namespace SourceCode.Workflow.Common.IO
{
    /// <summary>
    /// Directories.
    /// </summary>
    public class Directories
    {
        /// <summary>
        /// Creates the directory.
        /// </summary>
        /// <param name="DirectoryPath">The directory path.</param>
        /// <param name="IgnoreIfExists">if set to <c>true</c> [ignore if exists].</param>
        public static void CreateDirectory(string DirectoryPath, bool IgnoreIfExists)
        {
            try
            {
                // The non-short-circuit & evaluates Exists even when IgnoreIfExists is false;
                // either way the call falls through to CreateDirectory, which does not fail on an
                // existing folder.
                if (System.IO.Directory.Exists(DirectoryPath) & IgnoreIfExists)
                {
                    return;
                }
                // Any failure, such as a bad path or missing rights, is swallowed, and the caller
                // gets no sign of it.
                System.IO.Directory.CreateDirectory(DirectoryPath);
            }
            catch (Exception)
            {

            }
        }
    }
}
