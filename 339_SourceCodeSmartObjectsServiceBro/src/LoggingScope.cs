using System;
using System.Diagnostics.Tracing;

namespace SourceCode.SmartObjects.ServiceBroker
{
    /// <summary>
    /// Gives each scope a fresh activity id and records the thread's earlier id so it can be put
    /// back.
    /// </summary>
    public abstract class LoggingScope
    {
        private readonly Guid _previousActivityId;

        public LoggingScope()
        {
            ActivityId = Guid.NewGuid();

            // Set the new id and get the old one back to restore later
            try
            {
                EventSource.SetCurrentThreadActivityId(ActivityId, out _previousActivityId);
            }
            catch (NotImplementedException)
            {
                // Mono keeps no thread activity ids; the scope still has its own.
            }
        }

        public Guid ActivityId { get; private set; }

        // For "forking" tasks on the same thread:
        // Updates the ActivityId and restores the original ActivityId from this scope
        public void Cleanup()
        {
            if (ActivityId != EventSource.CurrentThreadActivityId)
                ActivityId = EventSource.CurrentThreadActivityId;

            try
            {
                EventSource.SetCurrentThreadActivityId(_previousActivityId);
            }
            catch (NotImplementedException)
            {
            }
        }
    }
}
