/*
 * Gives the current thread a new EventSource activity ID when a scope is built and keeps the
 * thread's prior ID so Cleanup can restore it. Cleanup works on whichever thread calls it.
 */
using System;
using System.Diagnostics.Tracing;

namespace SourceCode.Forms.Runtime.Logger
{
    internal abstract class LoggingScope
    {
        private Guid _previousActivityId;

        public LoggingScope(LoggingItemType loggingItemType, string name = null)
        {
            this.LoggingItemType = loggingItemType;
            this.Name = name;
            this.ActivityId = Guid.NewGuid();
            EventSource.SetCurrentThreadActivityId(ActivityId, out _previousActivityId);
        }

        public Guid ActivityId
        {
            get;
            private set;
        }

        public LoggingItemType LoggingItemType
        {
            get;
        }

        public string Name
        {
            get;
        }

        public void Cleanup()
        {
            // If the thread's activity ID changed during the scope, ActivityId takes that value
            // before the earlier ID is restored.
            if (this.ActivityId != EventSource.CurrentThreadActivityId)
            {
                this.ActivityId = EventSource.CurrentThreadActivityId;
            }

            EventSource.SetCurrentThreadActivityId(_previousActivityId);
        }
    }
}
