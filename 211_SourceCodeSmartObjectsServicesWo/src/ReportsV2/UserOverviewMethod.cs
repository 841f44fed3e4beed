namespace SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2
{
    /// <summary>
    /// BPM Reporting Methods
    /// </summary>
    internal enum UserOverviewMethod
    {
        /// <summary>
        /// Gets the tasks assigned to a given user
        /// </summary>
        AssignedTasks = 5,
        /// <summary>
        /// Gets all tasks for a given user filtered by process type, limit 10 sorted by start date and process name
        /// </summary>
        ActiveTasksByProcessType = 2,
        /// <summary>
        /// Gets all tasks for a given user filtered by process activity, limit 10 sorted by start date and process name
        /// </summary>
        ActiveTasksByActivity = 0,
        /// <summary>
        /// Gets all tasks for a given user filtered by priority, limit 10 sorted by start date and process name
        /// </summary>
        ActiveTasksByPriority = 1,
        /// <summary>
        /// Gets a list of all tasks for a given user, limit 10 sorted by start date and process name
        /// </summary>
        ActiveTasksList = 3,
        /// <summary>
        /// Gets the current and total group task stats for the given user, and process participation
        /// </summary>
        AggregateStats = 4,
        /// <summary>
        /// Gets the average duration for all completed tasks assigned to the current user
        /// </summary>
        AverageTaskDuration = 6
    }
}
