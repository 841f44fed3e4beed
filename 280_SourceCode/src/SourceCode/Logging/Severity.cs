namespace SourceCode.Logging
{
    /// <summary>
    /// Represents log entry severity
    /// </summary>
    public enum Severity
    {
        /// <summary>
        /// All severity levels.
        /// </summary>
        All = 0,

        /// <summary>
        /// Ignored messages.
        /// </summary>
        Ignore = 1,

        /// <summary>
        /// Debug message.
        /// </summary>
        Debug = 2,

        /// <summary>
        /// Informational message.
        /// </summary>
        Info = 3,

        /// <summary>
        /// Warning message.
        /// </summary>
        Warning = 4,

        /// <summary>
        /// Error message.
        /// </summary>
        Error = 5
    }
}
