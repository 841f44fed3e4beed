namespace SourceCode.SharePoint15.Utilities
{
    /// <summary>
    /// Log Types
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// No log type
        /// </summary>
        None,
        /// <summary>
        /// Information
        /// </summary>
        Information,
        /// <summary>
        /// Warning
        /// </summary>
        Warning,
        /// <summary>
        /// Error
        /// </summary>
        Error
    }

    /// <summary>
    /// Log Sources
    /// </summary>
    public enum LogSourceTypes
    {
        /// <summary>
        /// No log source
        /// </summary>
        None,
        /// <summary>
        /// K2 SharePoint Workflow Integration
        /// </summary>
        K2SharePointWorkflowIntegration,
        /// <summary>
        /// K2 SourceCode SharePoint Client
        /// </summary>
        K2SourceCodeSharePointClient,
        /// <summary>
        /// K2 SourceCode SharePoint Broker
        /// </summary>
        K2SourceCodeSharePointBroker,
        /// <summary>
        /// Application (the SharePoint process starter)
        /// </summary>
        Application,
        /// <summary>
        /// Service (the SharePoint process starter)
        /// </summary>
        Service,
        /// <summary>
        /// The web designer's forms framework, on behalf of the designer in the browser
        /// </summary>
        ClientSide
    }

    /// <summary>
    /// Log Levels
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Don't log
        /// </summary>
        None,
        /// <summary>
        /// Log information messages
        /// </summary>
        Information,
        /// <summary>
        /// Log warnings
        /// </summary>
        Warnings,
        /// <summary>
        /// Log errors
        /// </summary>
        Errors,
        /// <summary>
        /// Log errors with debug
        /// </summary>
        Debug,
        /// <summary>
        /// Log everything
        /// </summary>
        All
    }

    /// <summary>
    /// Log Verbosity
    /// </summary>
    public enum LogVerbosity
    {
        /// <summary>
        /// Log only a short message
        /// </summary>
        Minimal,
        /// <summary>
        /// Log a medium message
        /// </summary>
        Normal,
        /// <summary>
        /// Log the exception with all details
        /// </summary>
        Detailed
    }

}
