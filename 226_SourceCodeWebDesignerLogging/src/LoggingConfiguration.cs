using SourceCode.Logging;

namespace SourceCode.WebDesigner.Logging
{
    /// <summary>
    /// Values set once by Logger.InitConfig and shared by reference with the FileLogger it creates.
    /// </summary>
    public class LoggingConfiguration
    {
        /// <summary>
        /// Gets or sets the configured severity.
        /// </summary>
        /// <value>The configured severity.</value>

        public Severity ConfiguredSeverity { get; set; }
        /// <summary>
        /// Turned off by InitConfig when the log folder is missing or unset.
        /// </summary>
        public bool IsEnabled { get; set; }
        /// <summary>
        /// Gets or sets the log path.
        /// </summary>
        /// <value>The path.</value>
        public string LogPath { get; set; }
        /// <summary>
        /// File name without extension; the date and extension are appended on each write.
        /// </summary>
        public string LogFileName { get; set; }
        public string LogFileExtension { get; set; }
        public bool LogStackTrace { get; set; }
    }
}
