/*
 * Sorts deployment messages into three lists by severity. Add wraps the source, message and
 * optional exception in a DeploymentEventLogEntry and appends it to Info, Warnings or Errors
 * according to the LogLevel; any other level is dropped.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.DeploymentTasks.SharePoint.WorkflowIntegration
{
    public class DeploymentEventLog
    {
        public DeploymentEventLog()
        {
            this.Info = new List<DeploymentEventLogEntry>();
            this.Warnings = new List<DeploymentEventLogEntry>();
            this.Errors = new List<DeploymentEventLogEntry>();
        }
        public void Add(LogLevel level, string source, string message, Exception ex)
        {
            if (level == LogLevel.Info)
            {
                this.Info.Add(new DeploymentEventLogEntry(source, message, ex));
            }
            if (level == LogLevel.Warning)
            {
                this.Warnings.Add(new DeploymentEventLogEntry(source, message, ex));
            }
            if (level == LogLevel.Error)
            {
                this.Errors.Add(new DeploymentEventLogEntry(source, message, ex));
            }
        }
        /// <summary>
        /// The setters are public, so a caller may swap in a different list, and Add then appends
        /// to that list. WorkflowIntegrationService merges another log by copying these lists with
        /// AddRange.
        /// </summary>
        public List<DeploymentEventLogEntry> Info { get; set; }
        public List<DeploymentEventLogEntry> Warnings { get; set; }
        public List<DeploymentEventLogEntry> Errors { get; set; }
    }
    public class DeploymentEventLogEntry
    {
        /// <summary>
        /// Leaves Source, Message and Exception null.
        /// </summary>
        public DeploymentEventLogEntry() { }
        public DeploymentEventLogEntry(string source, string message, Exception exception)
        {
            Source = source;
            Message = message;
            Exception = exception;
        }
        public string Source { get; set; }
        public string Message { get; set; }
        public Exception Exception { get; set; }
    }
}
