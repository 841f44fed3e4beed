/*
 * Formats a log entry as one line: a 24-hour timestamp to the second, then bracketed level, CID,
 * EVID and SCRID tags, then the message.
 */
using SourceCode.JsServiceProvider.Domain;

namespace SourceCode.JsServiceProvider.Host.V1.Services.Logging
{
	public static class ScriptLogExtensions
	{
		public static string FormatMessage(this ScriptLog s) => $"[{s.TimeStamp:yyyy-MM-dd HH:mm:ss}][{s.LogLevel}][CID:{s.CorrelationId}][EVID:{s.EnvironmentId}][SCRID:{s.ScriptId}] {s.Message}";
	}
}
