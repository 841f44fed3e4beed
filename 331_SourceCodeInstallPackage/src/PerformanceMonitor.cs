using System.Collections.Generic;
using SourceCode.Install.Logging;

namespace SourceCode.Install.Package
{
	/// <summary>
	/// The measured steps of a run, written to the log at its end.
	/// </summary>
	public static class PerformanceMonitor
	{
		public static List<MeasuredItem> Items { get; } = new List<MeasuredItem>();

		public static void LogPerformanceReport()
		{
			Log.WriteIndent("Performance report");
			foreach (var item in Items)
			{
				Log.Write("{0}: {1}", item.Name, item.Duration);
			}
			Log.WriteUnindent("Done");
		}
	}
}
