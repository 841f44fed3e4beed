/*
 * Writes messages and exception text to the Windows event log under a source taken from the
 * application name resource. The static overloads forward to an IEventLogger only when one is
 * given, so callers may pass null to skip logging without checking first.
 */
using System;
using System.Diagnostics;

namespace SourceCode.Management.SnapIns.Common
{
	public class EventLogger : IEventLogger
	{
		private string eventSource = Resources.AppName;

		public void LogEvent(string message)
		{
			EventLog.WriteEntry(eventSource, message);
		}

		public void LogEvent(Exception exception)
		{
			EventLog.WriteEntry(eventSource, exception.ToString());
		}

		public void LogEvent(string message, Exception exception)
		{
			// With an exception, its full ToString text follows the message on a new line. Without
			// one, the entry is the message plus a trailing CRLF.
			if (exception != null)
				EventLog.WriteEntry(eventSource, string.Format("{0}\r\n{1}", message, exception.ToString()));
			else
				EventLog.WriteEntry(eventSource, string.Format("{0}\r\n{1}", message, string.Empty));
		}

		public static void LogEvent(IEventLogger eventLogger, string message)
		{
			if (eventLogger != null)
				eventLogger.LogEvent(message);
		}

		public static void LogEvent(IEventLogger eventLogger, Exception exception)
		{
			if (eventLogger != null)
				eventLogger.LogEvent(exception);
		}

		public static void LogEvent(IEventLogger eventLogger, string message, Exception exception)
		{
			if (eventLogger != null)
				eventLogger.LogEvent(message, exception);
		}
	}
}
