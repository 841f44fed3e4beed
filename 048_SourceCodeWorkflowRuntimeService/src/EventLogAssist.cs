/*
 * Thin wrappers over EventLog.WriteEntry that write messages under one of three event sources read
 * from resources, at error, information, warning or a caller-chosen level. Every method swallows
 * all exceptions, so a missing source or denied log access never disturbs the calling code, and
 * such messages are lost without notice.
 */
using System;

namespace SourceCode.Workflow.RuntimeServices.Functions
{
    /// <summary>
    /// Class containing methods to output events to the event log
    /// </summary>
    [Serializable]
    class EventLogAssist
    {
        /// <summary>
        /// The source names are read from resources once, when the type initializes, and callers
        /// such as the client-event functions pass them as the source argument.
        /// </summary>
        internal static readonly string formsGenerationSource = Resources.eventLogSourceFormsGeneration;
        internal static readonly string workflowIntegrationSource = Resources.eventLogSourceWorkflowIntegration;
        internal static readonly string eventsIntegrationSource = Resources.eventLogSourceEventsIntegration;
        
        /// <summary>
        /// Writes a message to the event log.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="msg"></param>
        /// <param name="type"></param>
        /// <param name="eventID"></param>
        public static void WriteToLog(string source, string msg, System.Diagnostics.EventLogEntryType type, int eventID)
        {
            try
            {
                // Unlike the other writers, this one takes an explicit entry type and event ID.
                System.Diagnostics.EventLog.WriteEntry(source, msg, type, eventID);
            }
            catch
            {   
            }
           
        }

        /// <summary>
        /// Writes an error message to the event log.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="msg"></param>
        public static void WriteErrorToLog(string source, string msg)
        {
            try
            {
                System.Diagnostics.EventLog.WriteEntry(source, msg, System.Diagnostics.EventLogEntryType.Error);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes an info message to the event log.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="msg"></param>
        public static void WriteInfoToLog(string source, string msg)
        {
            try
            {
                System.Diagnostics.EventLog.WriteEntry(source, msg, System.Diagnostics.EventLogEntryType.Information);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes a warning message to the event log.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="msg"></param>
        public static void WriteWarningToLog(string source, string msg)
        {
            try
            {
                System.Diagnostics.EventLog.WriteEntry(source, msg, System.Diagnostics.EventLogEntryType.Warning);
            }
            catch
            {
            }
        }
    }
    
}
