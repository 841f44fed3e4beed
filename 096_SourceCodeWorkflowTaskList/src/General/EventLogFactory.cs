/*
 * Writes entries to the Windows event log under one fixed source name, as errors carrying the full
 * exception text or as information messages; each write sits in a try with an empty catch, so a
 * failed write is dropped and never reaches the caller.
 */
using System;
using System.Xml.Serialization;

namespace SourceCode.Workflow.TaskList.General
{
	internal class EventLogFactory
	{
		public static void WriteError(string pExplanation, Exception pException)
		{
			try
			{
				System.Diagnostics.EventLog.WriteEntry("CALRELIO.net Task List", pExplanation + "\n\n" + pException.ToString(), System.Diagnostics.EventLogEntryType.Error);
			}
			catch
			{
			}
		}

		public static void WriteMessage(string pMessageTitle, string pMessageBody)
		{
			try
			{
				System.Diagnostics.EventLog.WriteEntry("CALRELIO.net Task List", pMessageTitle + "\n\n" + pMessageBody, System.Diagnostics.EventLogEntryType.Information);
			}
			catch
			{
			}
		}
	}
}
