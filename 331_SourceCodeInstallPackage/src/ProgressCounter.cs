using System;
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

		/// <summary>
		/// The target being run, set as it starts.
		/// </summary>
		public static Target CurrentTarget { get; set; }

		public delegate void StartedEventHandler(object sender, EventArgs e);

		/// <summary>
		/// The progress line comes as the sender.
		/// </summary>
		public delegate void ProgressEventHandler(object message, EventArgs e);

		public delegate void CompletedEventHandler(object sender, EventArgs e);

		public static event StartedEventHandler Started;

		public static event ProgressEventHandler Progress;

		/// <summary>
		/// Raised once a target is added to InstalledTargets.
		/// </summary>
		public static event CompletedEventHandler Completed;

		public static void EntryStarted(string id)
		{
			CurrentEntry = id;
			Log.WriteDebug($"Entry started: {id}");
			Started?.Invoke(id, EventArgs.Empty);
		}

		public static void EntryProgress(string message)
		{
			Log.WriteDebug($"{CurrentEntry}: {message}");
			Progress?.Invoke(message, EventArgs.Empty);
		}

		public static void EntryCompleted(Target target)
		{
			InstalledTargets.Add(target);
			Completed?.Invoke(target, EventArgs.Empty);
		}

		/// <summary>
		/// Forgets the targets of the last run.
		/// </summary>
		public static void Reset()
		{
			InstalledTargets.Clear();
			CurrentEntry = null;
			CurrentTarget = null;
		}

		public static void EntryProcessed(string id)
		{
			Log.WriteDebug($"Entry processed: {id}");
			CurrentEntry = null;
		}
	}
}
