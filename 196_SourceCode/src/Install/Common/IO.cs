using System;
using System.IO;

namespace SourceCode.Install.Common
{
    /// <summary>
    /// Folders the installer writes its working copies to.
    /// </summary>
    public static class IO
    {
        /// <summary>
        /// A folder under baseDirectory named after the current time (yyyyMMdd_HHmmss), created on
        /// request.
        /// </summary>
        public static string GetTimeStampedDirectory(string baseDirectory, bool create)
        {
            string directory = Path.Combine(baseDirectory, DateTime.Now.ToString("yyyyMMdd_HHmmss"));
            if (create)
                Directory.CreateDirectory(directory);
            return directory;
        }
    }
}
