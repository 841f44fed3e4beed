namespace SourceCode.Logging
{
    /// <summary>
    /// The InFormation Severity of the LogMessage
    /// </summary>
    public enum Severity
    {
        /// <summary>
        /// Values rise with severity, so Error is the highest.
        /// </summary>
        All = 0,
        Ignore = 1,
        Debug = 2,
        Info = 3,
        Warning = 4,
        Error = 5,
    }
}
