/*
 * Declares a serializable report type that can be built empty or from two install log lists.
 */
using SourceCode.Install.Logging;
using System;
using System.Collections.Generic;

namespace SourceCode.Install.System
{
    [Serializable]
    public class LogReport
    {
        public LogReport()
        {
        }

        public LogReport(List<InstallLog> logData1, List<InstallLog> logData2)
        {
        }
    }
}
