/*
 * Gives each form or view request its own ETW activity ID. The constructor makes a new GUID the
 * current thread's activity ID and remembers the previous one, and Cleanup restores that previous
 * ID. Subclasses only fix the item type.
 */
using System;

namespace SourceCode.Forms.Logger
{
	internal abstract class LoggingScope
	{
		private Guid _previousActivityId;

		public LoggingScope(LoggingItemType loggingItemType, string name)
		{
			// A null or empty name throws before any thread state changes.
			if (string.IsNullOrEmpty(name)) { throw new ArgumentException(nameof(name)); }

			LoggingItemType = loggingItemType;
			Name = name;

			// internally sets the ETW ActivityId
			ActivityId = Guid.NewGuid();

			// store previous ID for cleanup reset
			System.Diagnostics.Tracing.EventSource.SetCurrentThreadActivityId(ActivityId, out _previousActivityId);
		}

		public Guid ActivityId { get; private set; }

		public LoggingItemType LoggingItemType { get; }

		public string Name { get; }

		/// <summary>
		/// If the thread's ID changed after construction, ActivityId takes that value before the
		/// previous ID is restored.
		/// </summary>
		public void Cleanup()
		{
			// update our local value in case it was reset elsewhere
			if (this.ActivityId != System.Diagnostics.Tracing.EventSource.CurrentThreadActivityId)
			{
				this.ActivityId = System.Diagnostics.Tracing.EventSource.CurrentThreadActivityId;
			}

			// reset ETW ActivityId
			System.Diagnostics.Tracing.EventSource.SetCurrentThreadActivityId(_previousActivityId);
		}
	}

	internal class ViewLoggingScope : LoggingScope
	{
		public ViewLoggingScope(string viewName) : base(LoggingItemType.View, viewName)
		{
		}
	}

	internal class FormLoggingScope : LoggingScope
	{
		public FormLoggingScope(string formName) : base(LoggingItemType.Form, formName)
		{
		}
	}
}
