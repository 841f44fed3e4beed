/*
 * Runs a worklist statistics detail report against a workflow log database and returns one
 * WorklistStatisticItem per row. GetWorklistStatisticItems loads an embedded XML report definition
 * and builds a five-entry token table. It removes the Compare, GroupBy, Param1 and Param2 entries
 * from the filter, binds them as named parameters and lets HelperFunctions add the rest. Each
 * row's groupings, folio, start and end dates and duration are parsed into a new item. The
 * instance's DacSettings, set by the connection-string or DacSettings constructor, is required
 * before the query runs.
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
    /// One detail row: three grouping texts, a folio, start and end times and a decimal Duration,
    /// filled from the reader by GetWorklistStatisticItems.
    /// </summary>
    public class WorklistStatisticItem
    {
        private DacSettings _workflowLogDacSettings;
        public string Grouping1 { get; set; }
        public string Grouping2 { get; set; }
        public string Grouping3 { get; set; }
        public string Folio { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public decimal Duration { get; set; }

        public WorklistStatisticItem()
        {

        }
        /// <summary>
        /// Converts the connection string to DacSettings via HelperFunctions, then chains to the
        /// DacSettings constructor.
        /// </summary>
        public WorklistStatisticItem(string workflowLogConnectionString) : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString))
        {
        }

        public WorklistStatisticItem(DacSettings workflowLogDacSettings) : this()
        {
            _workflowLogDacSettings = workflowLogDacSettings;
        }
    }

    public class WorklistStatisticItems : IEnumerable, IDisposable
    {
        private DacSettings _workflowLogDacSettings;

        /// <summary>
        /// Holds the rows exposed by the indexer and GetEnumerator; Dispose sets it to null, so any
        /// later Add, Remove, index or enumeration throws NullReferenceException.
        /// </summary>
        private List<WorklistStatisticItem> _list = new List<WorklistStatisticItem>();

        public WorklistStatisticItems()
        {
        }
        public WorklistStatisticItems(string workflowLogConnectionString)
            : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString))
        {
        }
        public WorklistStatisticItems(DacSettings workflowLogDacSettings)
            : this()
        {
            _workflowLogDacSettings = workflowLogDacSettings;
        }

        public WorklistStatisticItem this[int i]
        {
            get
            {
                return _list[i];
            }
        }

        public void Add(WorklistStatisticItem item)
        {
            _list.Add(item);
        }

        public void Remove(WorklistStatisticItem item)
        {
            _list.Remove(item);
        }

        /// <summary>
        /// Queries with this instance's settings and returns a separate collection created without
        /// settings. The caller's filter dictionary is changed: the Compare, GroupBy, Param1 and
        /// Param2 keys are removed.
        /// </summary>
        public WorklistStatisticItems GetWorklistStatisticItems(string user, Dictionary<string, string> filter, string filterString, string containers)
        {
            WorklistStatisticItems WorklistStatisticItems = new WorklistStatisticItems();

            try
            {
                XmlDocument doc = GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.WorklistStatisticsItems.xml").CreateXmlDocument(false);

                // Column 0 is the token in the report text and column 1 its replacement;
                // filterString goes in as text, while the other four tokens become parameter names
                // whose values are bound after the command is created.
                string[,] replacementValues = new string[5, 2];
                replacementValues[0, 0] = "[XWHERE CLAUSE]";
                replacementValues[0, 1] = filterString;

                replacementValues[1, 0] = "[Compare]";
                replacementValues[1, 1] = "@InputCompare";

                replacementValues[2, 0] = "[GroupBY]";
                replacementValues[2, 1] = "@InputGroupBy";

                replacementValues[3, 0] = "[Param1]";
                replacementValues[3, 1] = "@InputParam1";

                replacementValues[4, 0] = "[Param2]";
                replacementValues[4, 1] = "@InputParam2";

                // Absent keys become empty strings, so all four parameters are always bound even
                // when the caller sends none of them.
                string compare = filter.ContainsKey("Compare") ? filter["Compare"].ToString() : string.Empty;
                string grouping = filter.ContainsKey("GroupBy") ? filter["GroupBy"].ToString() : string.Empty;
                string param1 = filter.ContainsKey("Param1") ? filter["Param1"].ToString() : string.Empty;
                string param2 = filter.ContainsKey("Param2") ? filter["Param2"].ToString() : string.Empty;
                // Taken out of the filter so GetReportQuery and AddCommandParameters see only the
                // remaining filter entries.
                filter.Remove("Compare");
                filter.Remove("GroupBy");
                filter.Remove("Param1");
                filter.Remove("Param2");

                DacCommand cmd = null;
                // A null or empty filterString uses the GetReportQuery overload without the filter
                // string argument.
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
                cmd.Parameters.AddWithValue("@InputParam1", param1);
                cmd.Parameters.AddWithValue("@InputParam2", param2);

                // Adds parameters for the entries still in the filter, after the fixed ones, using
                // the report definition.
                HelperFunctions.AddCommandParameters(ref cmd, doc, filter);

                using (cmd)
                {
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            WorklistStatisticItem statisticItem = new WorklistStatisticItem();

                            statisticItem.Grouping1 = reader["Grouping1"].ToString();
                            statisticItem.Grouping2 = reader["Grouping2"].ToString();
                            statisticItem.Grouping3 = reader["Grouping3"].ToString();
                            statisticItem.Folio = reader["Folio"].ToString();
                            // Both dates are parsed from their string form under the current
                            // culture; a DBNull value becomes an empty string and throws
                            // FormatException.
                            statisticItem.StartDate = DateTime.Parse(reader["StartDate"].ToString());
                            statisticItem.EndDate = DateTime.Parse(reader["EndDate"].ToString());
                            // Duration is parsed the same way, so a null duration in any row
                            // aborts the whole read.
                            statisticItem.Duration = decimal.Parse(reader["Duration"].ToString());

                            WorklistStatisticItems.Add(statisticItem);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Every error, including null settings or a parse failure, is rethrown as a new
                // Exception with only the original message.
                throw new Exception(ex.Message);
            }

            return WorklistStatisticItems;
        }

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Clears and releases the list; the collection cannot be used after this call.
        /// </summary>
        public void Dispose()
        {
            _list.Clear();
            _list = null;
        }

        #endregion
    }

}
