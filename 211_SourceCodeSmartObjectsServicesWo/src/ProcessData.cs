/*
 * Holds one process-level data value (instance id, process name, data name and value) and offers
 * two ways to query all such values using the embedded AllProcessData.xml report definition.
 * GetProcessData builds the query, runs it on the workflow log database and maps each result row
 * to a new ProcessData in a ProcessDataCollection. GetProcessDataSQL only builds the SQL text,
 * filling its database-prefix placeholder. It also loads the parameters into the caller's
 * SqlExecute, and the caller runs the query. Both methods rethrow any failure as a plain Exception
 * that carries only the message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using SourceCode.Data.DacClient;
using SourceCode.Data;
using SourceCode.Xml;
using System.Xml;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    /// <summary>
    /// ProcessData is obsolete, Consider using the Process Data service instead
    /// </summary>
    [Obsolete("ProcessData is obsolete, Consider using the Process Data service instead")]
    public class ProcessData
    {
        #region Private Members

        /// <summary>
        /// GetProcessData uses these settings to create its command and passes them to each result
        /// item and to the result collection.
        /// </summary>
        private DacSettings _workflowLogDacSettings;

        private String _processName;

        private int _processInstanceID;

        private String _dataName;

        private String _dataValue;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="workflowLogConnectionString"></param>
        public ProcessData(String workflowLogConnectionString)
            : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString))
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="workflowLogDacSettings"></param>
        public ProcessData(DacSettings workflowLogDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
        }

        #endregion

        #region Properties

        /// <summary>
        /// DataValue
        /// </summary>
        public String DataValue
        {
            get
            {
                return _dataValue;
            }
            set
            {
                _dataValue = value;
            }
        }


        /// <summary>
        /// DataName
        /// </summary>
        public String DataName
        {
            get
            {
                return _dataName;
            }
            set
            {
                _dataName = value;
            }
        }

        /// <summary>
        /// ProcessInstanceID
        /// </summary>
        public int ProcessInstanceID
        {
            get
            {
                return _processInstanceID;
            }
            set
            {
                _processInstanceID = value;
            }
        }

        /// <summary>
        /// ProcessName
        /// </summary>
        public String ProcessName
        {
            get
            {
                return _processName;
            }
            set
            {
                _processName = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// GetProcessData
        /// </summary>
        /// <param name="user"></param>
        /// <param name="filter"></param>
        /// <param name="containers"></param>
        /// <returns></returns>
        public ProcessDataCollection GetProcessData(string user, Dictionary<String, String> filter, string containers)
        {
            // The collection shares this object's settings, so returned items can reach the same
            // database.
            ProcessDataCollection results = new ProcessDataCollection(_workflowLogDacSettings);
            try
            {
                // Both methods read the report definition from the assembly's embedded resources,
                // so the resource name must match the embedded file exactly.
                XmlDocument doc = XmlExtensions.CreateXmlDocument(GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.AllProcessData.xml"), false);

                DataTable dt = new DataTable("result");

                // HelperFunctions builds the query text from the definition and filter, then adds
                // parameters from the same inputs so their names line up with the text.
                DacCommand command = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(doc, null, filter), CommandType.Text);
                //Add parameters
                HelperFunctions.AddCommandParameters(ref command, doc, filter);
                command.Parameters.AddWithValue("@User", user);
                command.Parameters.AddWithValue("@Proc", "None");
                command.Parameters.AddWithValue("@Containers", containers);
                // The query template has a "{0}" slot for a database prefix, which
                // GetProcessDataSQL fills. Blanking it here makes names resolve in the
                // connection's own database.
                command.CommandText = command.CommandText.Replace("{0}", "");
                // The using block disposes the command once the table is read, even if execution
                // throws.
                using (command)
                {
                    dt = command.ExecuteDataTable();
                }

                // With zero rows, an empty collection is returned.
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        ProcessData item = new ProcessData(_workflowLogDacSettings);
                        // Each column is read through ToString, so a NULL ProcessInstanceID
                        // becomes "" and int.Parse throws FormatException. The catch block below
                        // rewraps it.
                        item.ProcessInstanceID = int.Parse(row["ProcessInstanceID"].ToString());
                        item.ProcessName = row["ProcessName"].ToString();
                        item.DataName = row["DataName"].ToString();
                        item.DataValue = row["DataValue"].ToString();
                        results.Add(item);
                    }
                }
                // This cleanup runs only on success; if anything throws, these steps are skipped.
                dt.Clear();
                dt.Dispose();
                dt = null;
                doc.RemoveAll();
                doc = null;
            }
            catch (Exception ex)
            {
                // Only the message is kept, so the caller loses the original exception type and
                // stack trace.
                throw new Exception(ex.Message);
            }
            return results;
        }

        /// <summary>
        /// GetProcessDataSQL
        /// </summary>
        /// <param name="user"></param>
        /// <param name="filter"></param>
        /// <param name="filterString"></param>
        /// <param name="se"></param>
        /// <param name="containers"></param>
        /// <returns></returns>
        public String GetProcessDataSQL(String user, Dictionary<String, String> filter, String filterString, SqlExecute se, string containers)
        {
            ProcessDataCollection results = new ProcessDataCollection("");
            try
            {
                XmlDocument doc = XmlExtensions.CreateXmlDocument(GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.AllProcessData.xml"), false);
                string sql = string.Empty;
                // A non-empty filterString is passed to the four-argument GetReportQuery;
                // otherwise only the dictionary filter shapes the query.
                if (!string.IsNullOrEmpty(filterString))
                {
                    sql = HelperFunctions.GetReportQuery(doc, null, filter, filterString);
                }
                else
                {
                    sql = HelperFunctions.GetReportQuery(doc, null, filter);
                }
                // Now add some more parameters
                se.Parameters.Add(new SqlParameter("@User", (object)user ?? DBNull.Value));
                // "None" is a fixed @Proc value, the same in both query methods.
                se.Parameters.Add(new SqlParameter("@Proc", "None"));
                se.Parameters.Add(new SqlParameter("@Containers", containers));
                string dbName = string.Empty;
                // When the data sits on another server, the server name is added to the prefix.
                // For server "S1" and catalog "Log", this gives "[S1].[Log].[dbo]."; otherwise the
                // prefix is "[Log].[dbo].".
                if (se.DifferentSQLServer)
                {
                    dbName = String.Format(@"[{0}].[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                }
                else
                {
                    dbName = String.Format(@"[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                }
                // string.Format puts the prefix into "{0}"; any other unescaped brace in the query
                // text would make this throw FormatException.
                sql = string.Format(sql, dbName);
                // Filter parameters are added after the fixed ones into the same SqlExecute, which
                // the caller then uses with the returned text.
                HelperFunctions.AddSqlQueryParameters(ref se, doc, filter);

                doc.RemoveAll();
                doc = null;
                // Only the SQL text is returned; nothing is run against the database here.
                return sql;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        #endregion
    }
}
