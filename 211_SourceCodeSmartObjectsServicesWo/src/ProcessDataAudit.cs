/*
 * Reads process data audit rows using a SQL report template embedded in the assembly and exposes
 * them as an enumerable list of plain records. ProcessDataAudit holds one row's values, while
 * ProcessDataAuditList holds two DacSettings and either runs the query itself, mapping each result
 * row into a ProcessDataAudit, or only builds the SQL text and adds its parameters to a
 * caller-supplied SqlExecute. Both paths load the same XML definition and choose the
 * GetReportQuery overload by whether filterString is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.Data;
using SourceCode.Data.DacClient;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.Xml;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    /// <summary>
    /// One audit row as mapped from the ProcessName, ProcInstID, DataName, Destination,
    /// CurrentValue and DateChanged columns of the report result.
    /// </summary>
    [Obsolete("ProcessDataAudit is obsolete, Consider using the Process Data Audit service instead")]
    public class ProcessDataAudit
    {

        #region Variables

        private string _processName;
        private int _procInstID;
        private string _dataName;
        private string _destination;
        private string _currentValue;
        private DateTime _dateChanged;

        #endregion

        #region Properties

        public DateTime DateChanged
        {
            get
            {
                return _dateChanged;
            }
            set
            {
                _dateChanged = value;
            }
        }
        public string CurrentValue
        {
            get
            {
                return _currentValue;
            }
            set
            {
                _currentValue = value;
            }
        }
        public string Destination
        {
            get
            {
                return _destination;
            }
            set
            {
                _destination = value;
            }
        }
        public string DataName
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
        public int ProcInstID
        {
            get
            {
                return _procInstID;
            }
            set
            {
                _procInstID = value;
            }
        }
        public string ProcessName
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

        #region Constructor

        public ProcessDataAudit()
        {
        }

        #endregion
    }
    /// <summary>
    /// A list of audit rows that also runs the report query, returning results as a new list that
    /// carries the same database settings.
    /// </summary>
    [Obsolete("ProcessDataAuditList is obsolete, Consider using the Process Data Audit service instead")]
    public class ProcessDataAuditList
        : IEnumerable
    {
        #region Variables

        /// <summary>
        /// Used to create and run the report command in GetProcessInstanceDataAudit.
        /// </summary>
        DacSettings _workflowLogDacSettings;
        /// <summary>
        /// Not read by the query methods shown; it is only passed on to each list they create.
        /// </summary>
        DacSettings _workflowDacSettings;
        private List<ProcessDataAudit> _list = new List<ProcessDataAudit>();

        #endregion

        #region Constructor

        /// <summary>
        /// Builds both DacSettings from raw connection strings through HelperFunctions, then chains
        /// to the settings constructor.
        /// </summary>
        public ProcessDataAuditList(string workflowLogConnectionString, string workflowConnectionString)
            : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString), HelperFunctions.CreateDacSettings(workflowConnectionString))
        { }

        public ProcessDataAuditList(DacSettings workflowLogDacSettings, DacSettings workflowDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
            _workflowDacSettings = workflowDacSettings;

        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a new list and leaves this instance's own items untouched, so calling it twice
        /// gives two independent lists.
        /// </summary>
        public ProcessDataAuditList GetProcessInstanceDataAudit(string user, Dictionary<string, string> filter, string filterString, string containers)
        {
            ProcessDataAuditList list = new ProcessDataAuditList(_workflowLogDacSettings, _workflowDacSettings);
            try
            {
                XmlDocument doc = XmlExtensions.CreateXmlDocument(GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessDataAudit.xml"), false);
                DataTable result = new DataTable("result");
                DacCommand cmd = null;
                if (!string.IsNullOrEmpty(filterString))
                {
                    // A non-empty filterString selects the overload that also takes the filter
                    // string; otherwise only the filter dictionary shapes the query.
                    cmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(doc, null, filter, filterString), CommandType.Text);
                }
                else
                {
                    cmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(doc, null, filter), CommandType.Text);
                }

                cmd.Parameters.AddWithValue("@User", user);
                // @Proc is always sent as the literal "None".
                cmd.Parameters.AddWithValue("@Proc", "None");
                cmd.Parameters.AddWithValue("@Containers", containers);
                // Drops the {0} placeholder, so table names stay unqualified and resolve on the
                // database behind the log connection.
                cmd.CommandText = cmd.CommandText.Replace("{0}", "");

                // Adds the parameters the XML definition declares for the supplied filter entries.
                HelperFunctions.AddCommandParameters(ref cmd, doc, filter);
                using (cmd)
                {
                    result = cmd.ExecuteDataTable();
                }
                // With no rows the loop is skipped and an empty list is returned.
                if (result.Rows.Count > 0)
                {

                    foreach (DataRow row in result.Rows)
                    {
                        ProcessDataAudit pd = new ProcessDataAudit();
                        pd.ProcessName = row["ProcessName"].ToString();
                        // Parsed through ToString, so a DBNull value becomes an empty string and
                        // Convert.ToInt32 throws FormatException.
                        pd.ProcInstID = System.Convert.ToInt32(row["ProcInstID"].ToString());
                        pd.DataName = row["DataName"].ToString();
                        pd.Destination = row["Destination"].ToString();
                        pd.CurrentValue = row["CurrentValue"].ToString();
                        // The direct cast throws InvalidCastException if DateChanged is DBNull.
                        var dc = (DateTime)row["DateChanged"];
                        // Adds one second when milliseconds exceed 499 without clearing them, so
                        // 10:00:05.700 becomes 10:00:06.700 and 10:00:05.499 stays as it is.
                        pd.DateChanged = (dc.Millisecond > 499) ? dc.AddSeconds(1) : dc;
                        list.Add(pd);
                    }

                }

                return list;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns only the SQL text; parameters are added to se as a side effect, so the caller
        /// must run the returned text with that same se.
        /// </summary>
        internal string GetProcessInstanceDataAuditSQL(string user, Dictionary<string, string> filter, string filterString, SqlExecute se, string containers)
        {
            ActivityDataCollection process = new ActivityDataCollection("");
            try
            {
                XmlDocument doc = XmlExtensions.CreateXmlDocument(GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessDataAudit.xml"), false);
                string cmd = string.Empty;
                if (!string.IsNullOrEmpty(filterString))
                {
                    cmd = HelperFunctions.GetReportQuery(doc, null, filter, filterString);
                }
                else
                {
                    cmd = HelperFunctions.GetReportQuery(doc, null, filter);
                }

                // A null user is sent as DBNull rather than omitted.
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@User", (object)user ?? DBNull.Value));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Proc", "None"));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Containers", containers));

                string ds = string.Empty;
                // With DifferentSQLServer, server "S" and catalog "C", the prefix becomes
                // "[S].[C].[dbo].", a server-qualified name.
                if (se.DifferentSQLServer)
                {
                    ds = string.Format("[{0}].[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");

                }
                else
                {
                    // Format indexes 1 and 2 skip the server argument, so catalog "C" yields
                    // "[C].[dbo].".
                    ds = string.Format("[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                }
                //Replace {0} with dbname
                cmd = string.Format(cmd, ds);

                // Filter parameters go into se's collection by reference, alongside the three
                // added above.
                HelperFunctions.AddSqlQueryParameters(ref se, doc, filter);

                // The document is cleared once the SQL and parameters have been taken from it.
                doc.RemoveAll();
                doc = null;

                return cmd;

            }
            catch (Exception ex)
            {
                // Rethrows as a plain Exception with only the message, so the original exception
                // type and inner exception are not passed to callers.
                throw new Exception(ex.Message);
            }
        }
        #endregion

        #region interface Members
        public void Add(ProcessDataAudit item)
        {
            _list.Add(item);
        }

        /// <summary>
        /// ProcessDataAudit does not override Equals, so this removes the first entry that is the
        /// same instance.
        /// </summary>
        public void Remove(ProcessDataAudit item)
        {
            _list.Remove(item);
        }
        /// <summary>
        /// Read-only; an index outside zero to count minus one throws ArgumentOutOfRangeException
        /// from the backing list.
        /// </summary>
        public ProcessDataAudit this[int index]
        {
            get
            {
                return _list[index];
            }
        }

        /// <summary>
        /// Non-generic, so foreach callers receive items typed as object unless they name
        /// ProcessDataAudit as the loop type.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }
        #endregion
    }
}
