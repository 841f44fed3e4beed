/*
 * Defines ProcessEscalationData, one escalation log row, and ProcessEscalationDataCollection,
 * which loads such rows for a user and a container list or returns the SQL text for the same
 * report. The flow matches the event escalation report but reads ProcessEscalationData.xml.
 * GetEscalationData builds the query through GetReportQuery, drops {0} before creating the
 * command, binds @User and @Containers, executes and maps the rows. GetEscalationDataSQL fills {0}
 * with a database prefix and leaves the parameters in the caller's SqlExecute. Failures are
 * debug-logged and rethrown.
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
    #region ProcessEscalationData

    /// <summary>
    /// Plain data holder filled column by column from an escalation log row.
    /// </summary>
    public class ProcessEscalationData
    {
        #region Properties

        private DateTime _execDate;
        private int _procInstID;
        private int _actInstID;
        private string _escName;
        private int _procID;
        private int _actID;
        private string _processName;
        private string _activityName;
        private string _folio;
        public string Folio
        {
            get { return _folio; }
            set { _folio = value; }
        }

        public string ActivityName
        {
            get { return _activityName; }
            set { _activityName = value; }
        }

        public string ProcessName
        {
            get { return _processName; }
            set { _processName = value; }
        }

        public int ActID
        {
            get { return _actID; }
            set { _actID = value; }
        }

        public int ProcID
        {
            get { return _procID; }
            set { _procID = value; }
        }

        public string EscName
        {
            get { return _escName; }
            set { _escName = value; }
        }

        public int ActInstID
        {
            get { return _actInstID; }
            set { _actInstID = value; }
        }

        public int ProcInstID
        {
            get { return _procInstID; }
            set { _procInstID = value; }
        }

        /// <summary>
        /// Holds the log date after the half-second adjustment made in GetEscalationData.
        /// </summary>
        public DateTime ExecDate
        {
            get { return _execDate; }
            set { _execDate = value; }
        }

        #endregion

        #region Constructors

        public ProcessEscalationData()
        {

        }

        #endregion
    }
    #endregion

    #region ProcessEscalationDataCollection

    /// <summary>
    /// Non-generic enumerable, so callers must cast each item to ProcessEscalationData.
    /// </summary>
    public class ProcessEscalationDataCollection : IEnumerable
    {
        #region Properties

        private DacSettings _workflowLogDacSettings;
        /// <summary>
        /// Only stored and passed to result collections; all queries here use the log settings.
        /// </summary>
        private DacSettings _workflowDacSettings;

        #endregion

        #region Constructors

        /// <summary>
        /// Create an instance of this class.
        /// </summary>
        /// <param name="workflowLogConnectionString">The connection string for the WorkflowLog database.</param>
        /// <param name="workflowConnectionString">The connection string for the Workflow database.</param>
        public ProcessEscalationDataCollection(string workflowLogConnectionString, string workflowConnectionString)
            : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString), HelperFunctions.CreateDacSettings(workflowConnectionString))
        { }
        /// <summary>
        /// Backing list for Add, Remove and enumeration.
        /// </summary>
        private List<ProcessEscalationData> list = new List<ProcessEscalationData>();
        public ProcessEscalationDataCollection(DacSettings workflowLogDacSettings, DacSettings workflowDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
            _workflowDacSettings = workflowDacSettings;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a new collection and leaves this instance's list unchanged; no rows gives an
        /// empty collection.
        /// </summary>
        public ProcessEscalationDataCollection GetEscalationData(string user, Dictionary<string, string> filter, string containers)
        {
            ProcessEscalationDataCollection eventEscalationDataCollection = new ProcessEscalationDataCollection(_workflowLogDacSettings, _workflowDacSettings);

            try
            {
                XmlDocument xmlReportQuerySchemaDoc = GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessEscalationData.xml").CreateXmlDocument(ignoreInlineSchema: false);

                DataTable dtReport = new DataTable("result");
                //Create Dynamic query and filter by
                DacCommand dacCommand = _workflowLogDacSettings.CreateCommand(query: HelperFunctions.GetReportQuery(xmlDoc: xmlReportQuerySchemaDoc, filter: filter).Replace("{0}", string.Empty), commandType: CommandType.Text);
                
                // Bound by name to the markers in the template; {0} was already removed from the
                // query text before the command was created.
                dacCommand.Parameters.AddWithValue(parameterName: "@User", value: user);
                dacCommand.Parameters.AddWithValue(parameterName: "@Containers", value: containers);

                // The command is disposed right after the table is read.
                using (dacCommand)
                {
                    dtReport = dacCommand.ExecuteDataTable();
                }

                if (dtReport.Rows.Count > 0)
                {
                    foreach (DataRow dr in dtReport.Rows)
                    {
                        ProcessEscalationData data = new ProcessEscalationData();

                        //Bug 90542 Round Server Message Log date to full second when it ends with .5 or more
                        DateTime serverLogDate = (DateTime)dr["ExecutionDate"];
                        // Worked example: 08:15:59.500 has Millisecond 500, which is above 499, so
                        // AddSeconds(1) gives 08:16:00.500 and also rolls the minute. A time of
                        // 08:15:59.499 is unchanged.
                        data.ExecDate = serverLogDate.Millisecond > 499 ? serverLogDate.AddSeconds(1) : serverLogDate;

                        data.ProcessName = dr["ProcessName"].ToString();
                        // A NULL column becomes an empty string, and Convert.ToInt32 throws
                        // FormatException; the other ID columns behave the same way.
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
                // Debug-only logging; the bare throw keeps the original stack trace.
                Debug.WriteLine($"ProcessEscalationData: {ex}");
                throw;
            }
            
        }

        public string GetEscalationDataSQL(string user, Dictionary<string, string> filter, string filterString, SqlExecute se, string containers)
        {
            ProcessEscalationDataCollection eventEscalationDataCollection = new ProcessEscalationDataCollection(_workflowLogDacSettings, _workflowDacSettings);
            try
            {
                XmlDocument xmlReportQuerySchemaDoc = GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessEscalationData.xml").CreateXmlDocument(ignoreInlineSchema: false);

                //Create Dynamic query and filter by
                string query = string.Empty;
                // A non-empty filterString selects the overload that also takes it.
                if (!string.IsNullOrEmpty(filterString))
                {
                    query = HelperFunctions.GetReportQuery(xmlDoc: xmlReportQuerySchemaDoc, filter: filter, filterString: filterString);
                }
                else
                {
                    query = HelperFunctions.GetReportQuery(xmlDoc: xmlReportQuerySchemaDoc, filter: filter);
                }

                var server = string.Empty;

                // The prefix is [Server].[Catalog].[dbo]. for a different server, otherwise
                // [Catalog].[dbo].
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

                // A null user becomes DBNull.Value so that SqlClient sends NULL.
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@User", (object)user ?? DBNull.Value));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Containers", containers));
                // Empties the XML document after the query is built.
                xmlReportQuerySchemaDoc.RemoveAll();
                xmlReportQuerySchemaDoc = null;
                return query;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"ProcessEscalationData: {ex}");
                throw;
            }
        }

        public void Add(ProcessEscalationData actInstAudit)
        {
            list.Add(actInstAudit);
        }

        /// <summary>
        /// Removes only the first matching item and ignores items that are absent.
        /// </summary>
        public void Remove(ProcessEscalationData actInstAudit)
        {
            list.Remove(actInstAudit);
        }

        #region IEnumerable Members

        /// <summary>
        /// Changing the list during enumeration makes the next MoveNext throw
        /// InvalidOperationException.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }

        #endregion

        #endregion
    }
    #endregion
}
