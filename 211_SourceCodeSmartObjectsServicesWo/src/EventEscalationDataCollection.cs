/*
 * Loads escalation log rows for a user and a container list and wraps each one in an
 * EventEscalationData object. A second path returns the SQL text for the same report and fills a
 * caller's SqlExecute parameter list instead of running anything. Both paths read the query
 * template from the embedded EventEscalationData.xml resource and pass it through
 * HelperFunctions.GetReportQuery with the filter dictionary. The direct path runs the command
 * against the log DacSettings and returns a new collection. The SQL path substitutes a database
 * prefix into the {0} placeholders. Errors are written to debug output and rethrown unchanged.
 */
using System;
using System.Data;
using System.Collections;
using System.Xml;
using SourceCode.Data;
using SourceCode.Data.DacClient;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.Xml;
using System.Collections.Generic;
using System.Diagnostics;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    #region EventEscalationData

    /// <summary>
    /// Enumerates through the non-generic IEnumerable, so callers get object values and must cast
    /// them to EventEscalationData.
    /// </summary>
    public class EventEscalationDataCollection : IEnumerable
    {
        #region Properties

        /// <summary>
        /// Every command in this class is created from these settings.
        /// </summary>
        private DacSettings _workflowLogDacSettings;
        /// <summary>
        /// Only stored and handed to result collections; no query in this class runs against it.
        /// </summary>
        private DacSettings _workflowDacSettings;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds both DacSettings from the connection strings with
        /// HelperFunctions.CreateDacSettings, then chains to the settings constructor.
        /// </summary>
        public EventEscalationDataCollection(string workflowLogConnectionString, string workflowConnectionString) :
            this(HelperFunctions.CreateDacSettings(workflowLogConnectionString), HelperFunctions.CreateDacSettings(workflowConnectionString))
        { }
        /// <summary>
        /// Backing store for Add, Remove and enumeration; each instance starts with an empty list.
        /// </summary>
        private List<EventEscalationData> list = new List<EventEscalationData>();
        public EventEscalationDataCollection(DacSettings workflowLogDacSettings, DacSettings workflowDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
            _workflowDacSettings = workflowDacSettings;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a fresh collection filled from the query and leaves this instance's own list
        /// unchanged. A query with no rows yields an empty collection, not null.
        /// </summary>
        public EventEscalationDataCollection GetEscalationData(string user, Dictionary<string, string> filter, string containers)
        {
            EventEscalationDataCollection eventEscalationDataCollection = new EventEscalationDataCollection(_workflowLogDacSettings, _workflowDacSettings);

            try
            {
                // The resource name must match the embedded file's fully qualified manifest name
                // exactly.
                XmlDocument xmlReportQuerySchemaDoc = GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.EventEscalationData.xml").CreateXmlDocument(ignoreInlineSchema: false);

                DataTable dtReport = new DataTable("result");
                //Create Dynamic query and filter by
                DacCommand dacCommand = _workflowLogDacSettings.CreateCommand(query: HelperFunctions.GetReportQuery(xmlDoc: xmlReportQuerySchemaDoc, filter: filter), commandType: CommandType.Text);

                // Bound by name to the @User and @Containers markers in the template text.
                dacCommand.Parameters.AddWithValue(parameterName: "@User", value: user);
                dacCommand.Parameters.AddWithValue(parameterName: "@Containers", value: containers);

                //Replace {0} with an empty string. This does not apply to this query
                dacCommand.CommandText = dacCommand.CommandText.Replace("{0}", "");

                // Disposes the command as soon as the table is read; the rows stay in dtReport
                // afterwards.
                using (dacCommand)
                {
                    dtReport = dacCommand.ExecuteDataTable();
                }

                if (dtReport.Rows.Count > 0)
                {
                    foreach (DataRow dr in dtReport.Rows)
                    {
                        EventEscalationData data = new EventEscalationData();

                        //Bug 90542 Round Server Message Log date to full second when it ends with .5 or more
                        DateTime serverLogDate = (DateTime)dr["ExecutionDate"];
                        // Worked example: 12:30:45.600 has Millisecond 600, which is above 499, so
                        // it becomes 12:30:46.600. A time of 12:30:45.499 is kept as is.
                        // AddSeconds does not clear the milliseconds.
                        data.ExecDate = serverLogDate.Millisecond > 499 ? serverLogDate.AddSeconds(1) : serverLogDate;

                        data.ProcessName = dr["ProcessName"].ToString();
                        // A NULL column becomes an empty string through ToString, and
                        // Convert.ToInt32 rejects that with a FormatException, which the catch
                        // rethrows. The same applies to the other ID columns.
                        data.ProcID = Convert.ToInt32(dr["ProcessID"].ToString());
                        data.ProcInstID = Convert.ToInt32(dr["ProcInstID"].ToString());
                        data.ActInstID = Convert.ToInt32(dr["ActInstID"].ToString());
                        data.ActID = Convert.ToInt32(dr["ActivityID"].ToString());
                        data.Folio = dr["Folio"].ToString();
                        data.ActivityName = dr["ActivityName"].ToString();
                        data.EscName = dr["EscalationName"].ToString();

                        eventEscalationDataCollection.Add(actInstAudit: data);
                    }
                }
                return eventEscalationDataCollection;
            }
            catch (Exception ex)
            {
                // Debug.WriteLine only runs in debug builds; the bare throw keeps the original
                // stack trace.
                Debug.WriteLine($"EventEscalationData: {ex}");
                throw;
            }
        }

        public string GetEscalationDataSQL(string user, Dictionary<string, string> filter, string filterString, SqlExecute se, string containers)
        {
            EventEscalationDataCollection eventEscalationDataCollection = new EventEscalationDataCollection(_workflowLogDacSettings, _workflowDacSettings);
            try
            {
                XmlDocument xmlReportQuerySchemaDoc = GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.EventEscalationData.xml").CreateXmlDocument(ignoreInlineSchema: false);

                //Create Dynamic query and filter by
                string query = string.Empty;
                // A non-empty filterString selects the GetReportQuery overload that also takes it;
                // a null or empty one uses the filter dictionary alone.
                if (!string.IsNullOrEmpty(filterString))
                {
                    query = HelperFunctions.GetReportQuery(xmlDoc: xmlReportQuerySchemaDoc, filter: filter, filterString: filterString);
                }
                else
                {
                    query = HelperFunctions.GetReportQuery(xmlDoc: xmlReportQuerySchemaDoc, filter: filter);
                }

                var server = string.Empty;

                // Builds the object-name prefix used for {0}. With ServerName Srv and
                // InitialCatalog Db, it is [Srv].[Db].[dbo]. when the database is on a different
                // server, and [Db].[dbo]. otherwise.
                if (se.DifferentSQLServer)
                {
                    server = $"[{se.ServerName}].[{se.InitialCatalog}].[dbo].";
                }
                else
                {
                    server = $"[{se.InitialCatalog}].[dbo].";
                }
                query = string.Format(format: query, args: server);

                //Add SQL parameters based on the filters
                HelperFunctions.AddSqlQueryParameters(se: ref se, xmlDoc: xmlReportQuerySchemaDoc, filter: filter);

                // A null user is sent as DBNull.Value, because SqlClient treats a parameter whose
                // Value is null as not supplied.
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@User", (object)user ?? DBNull.Value));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Containers", containers));
                // Empties the loaded XML document; the query string is already complete.
                xmlReportQuerySchemaDoc.RemoveAll();
                xmlReportQuerySchemaDoc = null;
                return query;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"EventEscalationData: {ex}");
                throw;
            }
        }

        public void Add(EventEscalationData actInstAudit)
        {
            list.Add(actInstAudit);
        }

        public void Remove(EventEscalationData actInstAudit)
        {
            // List.Remove drops only the first matching item and does nothing when the item is
            // absent.
            list.Remove(actInstAudit);
        }

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            // If Add or Remove changes the list while this enumerator is in use, its next MoveNext
            // throws InvalidOperationException.
            return list.GetEnumerator();
        }

        #endregion

        #endregion
    }

    #endregion
}
