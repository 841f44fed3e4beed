using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.K2Management
{
    /// <summary>
    /// List of valid values for log levels.
    /// </summary>
    internal enum LogLevel
    {
        /// <summary>
        /// Values start at 10700 rather than 0. The numbers themselves are what get passed on, so
        /// they must stay fixed.
        /// </summary>
        Info = 10700,
        Debug = 10701,
        Error = 10702
    }
}
