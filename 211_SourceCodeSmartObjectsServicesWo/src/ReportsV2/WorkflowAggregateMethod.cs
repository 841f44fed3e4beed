namespace SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2
{
    /// <summary>
    /// BPM Reporting Methods
    /// </summary>
    internal enum WorkflowAggregateMethod
    {
        /// <summary>
        /// Get all workflow objects statistics
        /// </summary>
        GetWorkflowStatistics,

        /// <summary>
        /// Get statistics for process start counts
        /// </summary>
        GetProcessStartCount,

        /// <summary>
        /// Get list of process instances
        /// </summary>
        GetProcessList,

        /// <summary>
        /// Get a list of Process Types with Display Name and Instance Count, sorted by count
        /// </summary>
        GetProcessTypeStats,

        /// <summary>
        /// Get a list of Process/Activities with Display Name and Instance Count, sorted by count
        /// </summary>
        GetProcessTypeActivityStats,

        /// <summary>
        /// Get a list of folder paths
        /// </summary>
        ProcessFolderList,

        /// <summary>
        /// Get a list of filters
        /// </summary>
        ReportingFilters,

        /// <summary>
        /// Get the list of Process Sets by Folder
        /// </summary>
        ProcessSetByFolderList
    }
}
