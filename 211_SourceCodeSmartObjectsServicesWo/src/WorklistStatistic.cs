/*
 * Runs a worklist statistics report against a workflow log database and returns each result row as
 * a WorklistStatistic in a new collection. GetWorklistStatistics loads an embedded XML report
 * definition and maps query tokens to values or parameter names. It takes the Compare, GroupBy and
 * Measure entries out of the filter and binds them as parameters, then reads every row into a
 * WorklistStatistic. The DacSettings held by the instance is the only connection state the query
 * uses, so the instance must be built from a connection string or DacSettings before the method is
 * called.
 */
using System;
using System.Collections;
using System.Data;
using System.Xml;
using System.Collections.Generic;
using SourceCode.Data.DacClient;
using SourceCode.Data;
using SourceCode.Xml;


namespace SourceCode.SmartObjects.Services.WorkflowReporting
{

    /// <summary>
    /// One result row: two text/ID column pairs and a numeric Count, all filled from the reader by
    /// GetWorklistStatistics.
    /// </summary>
    public class WorklistStatistic
    {
        private DacSettings _workflowLogDacSettings;
        public string Column1 { get; set; }
        public string Column1ID { get; set; }
        public string Column2 { get; set; }
        public string Column2ID { get; set; }
        public decimal Count { get; set; }
        public WorklistStatistic()
        {
        }
        /// <summary>
        /// Turns the connection string into DacSettings through HelperFunctions and chains to the
        /// DacSettings constructor.
        /// </summary>
        public WorklistStatistic(string workflowLogConnectionString) : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString))
        {
        }

        public WorklistStatistic(DacSettings workflowLogDacSettings) : this()
        {
            _workflowLogDacSettings = workflowLogDacSettings;
        }
    }



    public class WorklistStatistics : IEnumerable, IDisposable
    {
        private DacSettings _workflowLogDacSettings;
        /// <summary>
        /// Backing store for the indexer, Add, Remove and enumeration; Dispose clears it and sets
        /// it to null, after which those members throw NullReferenceException.
        /// </summary>
        private List<WorklistStatistic> _list = new List<WorklistStatistic>();

        public WorklistStatistics()
        {
        }
        public WorklistStatistics(string workflowLogConnectionString)
            : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString))
        {
        }
        public WorklistStatistics(DacSettings workflowLogDacSettings)
            : this()
        {
            _workflowLogDacSettings = workflowLogDacSettings;
        }

        public WorklistStatistic this[int i]
        {
            get
            {
                return _list[i];
            }
        }

        public void Add(WorklistStatistic item)
        {
            _list.Add(item);
        }

        public void Remove(WorklistStatistic item)
        {
            _list.Remove(item);
        }

        /// <summary>
        /// Runs the query with this instance's settings but returns a fresh collection built with
        /// the parameterless constructor, so the result holds rows and no settings. The caller's
        /// filter dictionary loses its Compare, GroupBy and Measure keys as a side effect.
        /// </summary>
        public WorklistStatistics GetWorklistStatistics(string user, Dictionary<string, string> filter, string filterString, string containers)
        {
            WorklistStatistics worklistStatistics = new WorklistStatistics();

            try
            {
                XmlDocument doc = GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.WorklistStatistics.xml").CreateXmlDocument(false);

                // Each row pairs a token in the report text (column 0) with its replacement
                // (column 1); the last three tokens become parameter names, so their values are
                // bound below rather than written into the query text.
                string[,] replacementValues = new string[4, 2];
                replacementValues[0, 0] = "[XWHERE CLAUSE]";
                replacementValues[0, 1] = filterString;

                replacementValues[1, 0] = "[Compare]";
                replacementValues[1, 1] = "@InputCompare";

                replacementValues[2, 0] = "[GroupBY]";
                replacementValues[2, 1] = "@InputGroupBy";

                replacementValues[3, 0] = "[Measure]";
                replacementValues[3, 1] = "@InputMeasure";

                // A missing key yields an empty string, which is still bound as that parameter's
                // value.
                string compare = filter.ContainsKey("Compare") ? filter["Compare"].ToString() : string.Empty;
                string grouping = filter.ContainsKey("GroupBy") ? filter["GroupBy"].ToString() : string.Empty;
                string measure = filter.ContainsKey("Measure") ? filter["Measure"].ToString() : string.Empty;
                // Removed so the filter passed to GetReportQuery and AddCommandParameters holds
                // only the remaining entries and these three are not handled twice.
                filter.Remove("Compare");
                filter.Remove("GroupBy");
                filter.Remove("Measure");

                DacCommand cmd = null;
                // A null or empty filterString selects the GetReportQuery overload that does not
                // take it.
                if (!string.IsNullOrEmpty(filterString))
                {
                    cmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(doc, replacementValues, filter, filterString), CommandType.Text);
                }
                else
                {
                    cmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(doc, replacementValues, filter), CommandType.Text);
                }

                cmd.Parameters.AddWithValue("@User", user);
                cmd.Parameters.AddWithValue("@Containers", containers);

                cmd.Parameters.AddWithValue("@InputCompare", compare);
                cmd.Parameters.AddWithValue("@InputGroupBy", grouping);
                cmd.Parameters.AddWithValue("@InputMeasure", measure);

                // Strips any literal {0} still present in the command text before the filter
                // parameters are added.
                cmd.CommandText = cmd.CommandText.Replace("{0}", "");

                HelperFunctions.AddCommandParameters(ref cmd, doc, filter);

                using (cmd)
                {
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            WorklistStatistic statistics = new WorklistStatistic();

                            statistics.Column1 = reader["Column1"].ToString();
                            statistics.Column1ID = reader["Column1ID"].ToString();
                            statistics.Column2 = reader["Column2"].ToString();
                            statistics.Column2ID = reader["Column2ID"].ToString();
                            // Count is parsed from its string form under the current culture, so a
                            // DBNull value (empty string) throws FormatException and ends the
                            // read.
                            statistics.Count = decimal.Parse(reader["Count"].ToString());

                            worklistStatistics.Add(statistics);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure, such as null settings from the parameterless constructor or a parse
                // error, surfaces as a plain Exception carrying only the original message.
                throw new Exception(ex.Message);
            }

            return worklistStatistics;
        }

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            _list.Clear();
            _list = null;
        }

        #endregion
    }
}
