/*
 * Contract for logging a string, with type defaulting to Information and currentType to "GENERAL".
 */
using System.Diagnostics;

namespace SourceCode.Forms.Controls.Web.SDK.Utilities
{
	public interface ILogging
	{
		void Log(string str, EventLogEntryType type = EventLogEntryType.Information, string currentType = "GENERAL");
	}
}
