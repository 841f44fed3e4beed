/*
 * Writes messages to the Windows event log with Information.ServiceName as the source, either as
 * information entries or as errors. Any failure, such as an unregistered source or missing write
 * rights, is swallowed, so logging never throws to the caller.
 */
using System.Diagnostics;
using SourceCode.ServiceObjectModel.Server.Runtime.Service;

namespace SourceCode.ServiceObjectModel.Core.Reporting
{
    /// <summary>
    /// Summary description for EventLog.
    /// </summary>
    public class EventLog
    {
        public static void WriteEvent(string EventInfo)
        {
            try
            {
                System.Diagnostics.EventLog.WriteEntry(Information.ServiceName, EventInfo);
            }
            catch
            {
            }
        }

        public static void WriteErrorEvent(string EventInfo)
        {
            try
            {
                System.Diagnostics.EventLog.WriteEntry(Information.ServiceName, EventInfo, System.Diagnostics.EventLogEntryType.Error);
            }
            catch
            {
            }
        }
    }
}
