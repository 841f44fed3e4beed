using System;
using System.Collections.Generic;
using SourceCode.Workflow.Management;

namespace SourceCode.Runtime.Services.Workflow
{
    /// <summary>
    /// Defines a service that handles search and data retrieval for workflow often term objects.
    /// </summary>
    public interface IWorkflowDataService
    {
        /// <summary>
        /// Searches for process sets by name.
        /// </summary>
        /// <param name="wildcard">The search match.</param>
        /// <returns>The matches.</returns>
        IEnumerable<ProcessSet> SearchProcSets(string wildcard);

        /// <summary>
        /// Searches for activities.
        /// </summary>
        /// <param name="processName">The process name.</param>
        /// <param name="activityName">The activity name.</param>
        /// <returns>The matches, or <see langword="null"/> if the search operation failed.</returns>
        System.Collections.Generic.IEnumerable<Tuple<string, string>> SearchActivities(string processName, string activityName);

        /// <summary>
        /// Searches for events.
        /// </summary>
        /// <param name="processName">The process name.</param>
        /// <param name="eventName">The event name.</param>
        /// <returns>The matches, or <see langword="null"/> if the search operation failed.</returns>
        System.Collections.Generic.IEnumerable<Tuple<string, string, string>> SearchEvents(string processName, string eventName);

        /// <summary>
        /// Gets the process source.
        /// </summary>
        /// <param name="procSetFullName">The process set's full name.</param>
        /// <returns>The binary XML.</returns>
        byte[] GetProcessSource(string procSetFullName);
    }
}
