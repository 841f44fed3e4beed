/*
 * Holds per-process version counts read from the workflow log database. ProcVerCountList wraps a
 * List of ProcVerCount items and offers add, remove, index and enumeration. GetProcessVersionCount
 * runs the soGetProcVersions stored procedure for one process set and returns a fresh list with
 * one item per returned row. The list keeps both the log and the workflow DAC settings so that the
 * lists it creates can reach the same databases.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using SourceCode.Data.DacClient;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    /// <summary>
    /// ProcVertCount Class
    /// </summary>
    public class ProcVerCount
    {
        /// <summary>
        /// Only assigned through the ProcSetID setter; GetProcessVersionCount never sets it, so its
        /// items keep the default 0.
        /// </summary>
        int _procSetID;
        int _procCount;

        /// <summary>
        /// returns the total number of process versions.
        /// </summary>
        public int ProcCount
        {
            get { return _procCount; }
            set { _procCount = value; }
        }

        /// <summary>
        /// returns the process definition unique id
        /// </summary>
        public int ProcSetID
        {
            get { return _procSetID; }
            set { _procSetID = value; }
        }
    }

    /// <summary>
    /// ProcVertCountList Class
    /// </summary>
    public class ProcVerCountList : IEnumerable
    {
        /// <summary>
        /// ProcVertCountList Class
        /// </summary>
        /// <param name="workflowLogConnectionString"></param>
        /// <param name="workflowConnectionString"></param>
        public ProcVerCountList(string workflowLogConnectionString, string workflowConnectionString)
            : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString), HelperFunctions.CreateDacSettings(workflowConnectionString))
        {
        }

        /// <summary>
        /// Runs the version query and is passed unchanged to every list this instance creates.
        /// </summary>
        private SourceCode.Data.DacSettings _workflowLogDacSettings;
        /// <summary>
        /// Not used for any query here, only carried into the lists built by
        /// GetProcessVersionCount.
        /// </summary>
        private SourceCode.Data.DacSettings _workflowDacSettings;
        /// <summary>
        /// Backing store; items keep insertion order, which is the row order of the query result.
        /// </summary>
        private List<ProcVerCount> _list = new List<ProcVerCount>();

        /// <summary>
        /// ProcVertCountList Class
        /// </summary>
        /// <param name="workflowLogDacSettings">DacSettings of SourceCode.Workflow.Host.Logger.Database DAC</param>
        /// <param name="workflowDacSettings">DacSettings of SourceCode.Workflow.Host.Database DAC</param>
        public ProcVerCountList(SourceCode.Data.DacSettings workflowLogDacSettings, SourceCode.Data.DacSettings workflowDacSettings)
        {
            this._workflowLogDacSettings = workflowLogDacSettings;
            this._workflowDacSettings = workflowDacSettings;
        }

        /// <summary>
        /// GetProcessVersionCount Function
        /// </summary>
        /// <param name="user"></param>
        /// <param name="filter"></param>
        /// <param name="procSetID"></param>
        /// <returns></returns>
        public ProcVerCountList GetProcessVersionCount(string user, Dictionary<string, string> filter, int procSetID)
        {
            // Results go into a new list, so calling this repeatedly never grows the current
            // instance.
            ProcVerCountList procs = new ProcVerCountList(_workflowLogDacSettings, _workflowDacSettings);
            try
            {   // get rows from database     
                DataTable result = new DataTable("result");
                using (DacCommand cmd = _workflowLogDacSettings.CreateCommand("[ServerLog].[soGetProcVersions]", CommandType.StoredProcedure))
                {
                    // The procedure receives the process set ID under the @ProcID name.
                    cmd.Parameters.AddWithValue("@ProcID", procSetID);
                    result = cmd.ExecuteDataTable();
                }
                if (result.Rows.Count > 0)
                {
                    foreach (DataRow procRow in result.Rows)
                    {
                        ProcVerCount procCount = new ProcVerCount();
                        // Only ProcessCount is read from each row, through its string form; a
                        // DBNull value becomes an empty string, which makes Int32.Parse throw a
                        // FormatException.
                        procCount.ProcCount = Int32.Parse(procRow["ProcessCount"].ToString());
                        procs.Add(procCount);
                    }
                }
            }
            catch (Exception Err)
            {
                // Any failure is rethrown as a plain Exception that carries only the original
                // message, so callers do not see the original exception type or stack trace.
                throw new Exception(Err.Message);
            }
            return procs;
        }

        /// <summary>
        /// Add Function
        /// </summary>
        /// <param name="item"></param>
        public void Add(ProcVerCount item)
        {
            _list.Add(item);
        }

        /// <summary>
        /// Remove Function
        /// </summary>
        /// <param name="item"></param>
        public void Remove(ProcVerCount item)
        {
            _list.Remove(item);
        }

        /// <summary>
        /// Item Indexer
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ProcVerCount this[int index]
        {
            // Delegates to List, so an index outside 0..Count-1 throws
            // ArgumentOutOfRangeException.
            get { return _list[index]; }
        }

        #region IEnumerable Members

        /// <summary>
        /// GetEnumerator Function
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            // Returns the inner list's enumerator, so adding or removing items during enumeration
            // makes the next MoveNext throw.
            return _list.GetEnumerator();
        }

        #endregion


    }
}
