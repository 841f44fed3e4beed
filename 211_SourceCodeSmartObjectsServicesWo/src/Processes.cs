/*
 * A typed CollectionBase of Process objects that can fill itself with every process definition
 * listed in the log database. GetProcesses runs soGetProcesses, builds a Process per row carrying
 * this collection's two DAC settings, then loads each process's data fields, activities and XML
 * fields before appending it. Each row therefore costs several further queries, plus one more per
 * activity for its events.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using SourceCode.Data.DacClient;
using SourceCode.Data;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    /// <summary>
    /// Proccesses Class
    /// </summary>
    public class Processes : CollectionBase
    {
        /// <summary>
        /// Processes Class
        /// </summary>
        /// <param name="workflowLogConnectionString"></param>
        /// <param name="workflowConnectionString"></param>
        public Processes(string workflowLogConnectionString, string workflowConnectionString)
            : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString), HelperFunctions.CreateDacSettings(workflowConnectionString))
        {

        }

        /// <summary>
        /// Log settings run the process list and are passed to each Process, as are the workflow
        /// settings below.
        /// </summary>
        private SourceCode.Data.DacSettings _workflowLogDacSettings;
        private SourceCode.Data.DacSettings _workflowDacSettings;

        /// <summary>
        /// Processes Class
        /// </summary>
        /// <param name="workflowLogDacSettings">DacSettings of SourceCode.Workflow.Host.Logger.Database DAC</param>
        /// <param name="workflowDacSettings">DacSettings of SourceCode.Workflow.Host.Database DAC</param>
        public Processes(SourceCode.Data.DacSettings workflowLogDacSettings, SourceCode.Data.DacSettings workflowDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
            _workflowDacSettings = workflowDacSettings;
        }

        /// <summary>
        /// Add Function
        /// </summary>
        /// <param name="item"></param>
        public void Add(Process item)
        {
            InnerList.Add(item);
        }

        /// <summary>
        /// Remove Function
        /// </summary>
        /// <param name="item"></param>
        public void Remove(Process item)
        {
            InnerList.Remove(item);
        }

        /// <summary>
        /// Item Indexer
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public Process this[int i]
        {
            // An index outside 0..Count-1 throws ArgumentOutOfRangeException from the inner list.
            get { return (Process)InnerList[i]; }
            set { InnerList[i] = value; }
        }

        /// <summary>
        /// GetProcesses Function
        /// </summary>
        /// <returns></returns>
        public Processes GetProcesses()
        {
            // get rows from database     
            DataTable result = new DataTable("result");
            using (DacCommand cmd = _workflowLogDacSettings.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                // The process list comes from the log database, unlike Process.GetProcess, which
                // looks up one process in the workflow database.
                cmd.CommandText = "[ServerLog].[soGetProcesses]";
                result = cmd.ExecuteDataTable();
            }

            if (result.Rows.Count > 0)
            {
                foreach (DataRow procRow in result.Rows)
                {
                    Process proc = new Process(_workflowLogDacSettings, _workflowDacSettings);
                    // Full name, version and active flag are set before GetActivites, which copies
                    // them into each activity.
                    proc.ProcessFullName = procRow["FullName"].ToString();
                    proc.ProcessName = procRow["Name"].ToString();
                    proc.ProcessSetID = Int32.Parse(procRow["ProcSetID"].ToString());
                    proc.Folder = procRow["Folder"].ToString();
                    proc.Version = Int32.Parse(procRow["Ver"].ToString());
                    proc.Active = Boolean.Parse(procRow["Active"].ToString());
                    proc.ProcessID = Int32.Parse(procRow["ProcID"].ToString());
                    // Child collections need ProcessID first, since each of their queries keys on
                    // it.
                    proc.ProcessDataFields = proc.GetProcessDataFields(proc.ProcessID);
                    proc.Activities = proc.GetActivites(proc.ProcessID);
                    proc.ProcessXMLFields = proc.GetProcessXMLFields(proc.ProcessID);
                    // Appends without clearing, so a second call adds every process again.
                    Add(proc);
                }
            }
            // Returns this same instance, now holding the loaded processes.
            return this;
        }
    }
}
