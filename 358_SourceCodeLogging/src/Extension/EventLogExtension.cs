/*
 * Writes each message to the Windows event log, using the extension's full type name as the event
 * source and the message ID as the event ID.
 */
using System;
using System.Diagnostics;

//******************************************************************************
//
//	  Class:		EventLogExtension
//
//******************************************************************************
namespace SourceCode.Logging.Extension {
	public class EventLogExtension : BaseExtension {
		//----------------------------------------------------------------------
		protected override void LogMessage(MessageObject messageObject, string logStrMsg) {
			// Error is the default, so any severity not listed below is recorded as an error;
			// Debug shares Information with Info.
			EventLogEntryType	entryType = EventLogEntryType.Error;

			switch(messageObject.MessageSeverity) {
				case Severity.Debug:
				case Severity.Info:		entryType = EventLogEntryType.Information;	break;
				case Severity.Warning:	entryType = EventLogEntryType.Warning;		break;
				case Severity.Error:	entryType = EventLogEntryType.Error;		break;
			}

			// Write failures are reported on the console instead of propagating.
			try {
				EventLog.WriteEntry(this.GetType().ToString(), messageObject.MessageString, entryType, (int)messageObject.MessageID, 0);
			} catch (Exception e) {
				Console.WriteLine("ERROR: " + this.GetType().ToString() + ": " + e.Message);
			}
		}
	}
}
