using System.Collections.Generic;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package
{
	/// <summary>
	/// Follows the entry (target) being run: its start, progress lines and end, and the targets
	/// processed so far.
	/// </summary>
	public static class ProgressCounter
	{
		public static List<Target> InstalledTargets { get; } = new List<Target>();

		public static string CurrentEntry { get; private set; }

		public static void EntryStarted(string id)
		{
			CurrentEntry = id;
			Log.WriteDebug($"Entry started: {id}");
		}

		public static void EntryProgress(string message)
		{
			Log.WriteDebug($"{CurrentEntry}: {message}");
		}

		public static void EntryProcessed(string id)
		{
			Log.WriteDebug($"Entry processed: {id}");
			CurrentEntry = null;
		}
	}
}
