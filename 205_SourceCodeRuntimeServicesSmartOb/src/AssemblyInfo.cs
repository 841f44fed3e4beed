using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using SourceCode.Data.ProfileManager;
using SourceCode.Logging;
using SourceCode.Logging.Database;
using SourceCode.Logging.Database.Reader;
using SourceCode.Logging.Database.Writer;
using SourceCode.Logging.Diagnostics;
using SourceCode.Logging.EventLog;
using SourceCode.Logging.EventLog.Reader;
using SourceCode.Logging.EventLog.Writer;
using SourceCode.Logging.Response;

[assembly: AssemblyConfiguration("")]
[assembly: CLSCompliant(false)]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("4.0.0.0")]
[assembly: AssemblyFileVersion("4.2.42.16026")]
[assembly: SourceCode.Logging.Description("SmartObjects")]

#region SmartObject Services

#region Logging

namespace SourceCode.Runtime.Services.SmartObjects
{
    internal enum LogMessages
    {
        eDependencyError = 30101,
    }

    #region Error Handling Enums

    /// <summary>
    /// Identifies the type of message to be used when logging a dependancy error.
    /// </summary>
    [Serializable]
    public enum LogErrorMessageType
    {
        /// <summary>
        /// The debug message.
        /// </summary>
        Debug = 10101,
        /// <summary>
        /// The information message.
        /// </summary>
        Info = 10100,
        /// <summary>
        /// The error message.
        /// </summary>
        Error = 10102,
    }

    #endregion
}

#endregion

#endregion
