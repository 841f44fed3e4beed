using System;
using Microsoft.Build.Framework;
using Microsoft.Build.Logging;

namespace SourceCode.Workflow.Authoring
{
    /// <summary>
    /// Writes build output to the caller's file, appending so entries from earlier builds are kept.
    /// </summary>
    internal class InternalLogger : FileLogger
    {
        private String _fileName;

        public InternalLogger(String fileName)
        {
            _fileName = fileName;

            // The base logger reads these when it is initialized, by either Initialize overload,
            // and opens the file then.
            Parameters = "LOGFILE=" + _fileName + ";APPEND";
        }
    }
}
