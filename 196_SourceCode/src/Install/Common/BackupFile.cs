using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace SourceCode.Install.Common
{
    /// <summary>
    /// The struct storing the backup and resore files.
    /// </summary>
    public struct BackupFile
    {
        /// <summary>
        /// The source file name (actually the full file path)
        /// </summary>
        public string SourceFile;

        /// <summary>
        /// The destination file name (also, the destination full file path)
        /// </summary>
        public string DestinationFile;

        /// <summary>
        /// Flag stating whether or not is a restoration Backup Operation or a normal Backup Operation. This flag is usefull when defining whether to backup a file for later restoration or not.
        /// </summary>
        public bool Restore;
    }
}
