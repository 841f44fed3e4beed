namespace SourceCode.Management.Controls.Threading
{
    /// <summary>
    /// Completed is 0, so the zero default of a new field reads as done, not queued.
    /// </summary>
    public enum WorkItemStatus
    {
        /// <summary>WorkItem is done.</summary>
        Completed = 0,
        /// <summary>WorkItem is queued.</summary>
        Queued = 1,
        /// <summary>WorkItem is executing.</summary>
        Executing = 2,
        /// <summary>WorkItem has been aborted.</summary>
        Aborted = 3
    }
}
