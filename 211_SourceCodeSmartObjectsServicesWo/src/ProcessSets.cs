/*
 * Loads the process sets a user may see from the workflow log database. It can either run the
 * query itself or return its SQL text for a caller's SqlExecute to run. Both paths read the
 * AllProcSet.xml report definition embedded in the assembly and build the query with
 * HelperFunctions.GetReportQuery, passing filterString only when it is non-empty. Both bind @User,
 * @Proc fixed to "None", @Containers and the filter's parameters. GetProcessSets returns a new
 * ProcessSets that shares this instance's two DacSettings and does not change the receiver.
 * GetProcessSetsSQL instead adds the parameters to se and fills the query's {0} slot with a
 * database prefix.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using SourceCode.Data;
using SourceCode.Data.DacClient;
using SourceCode.Xml;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    /// <summary>
    /// Keeps items in insertion order in _list; the two DacSettings are only handed on to the new
    /// instance that GetProcessSets creates.
    /// </summary>
    public class ProcessSets : IEnumerable
    {
        private DacSettings _workflowLogDacSettings;
        private DacSettings _workflowDacSettings;

        /// <summary>
        /// Turns each connection string into DacSettings through HelperFunctions.CreateDacSettings
        /// and chains to the DacSettings constructor, so both constructors end with the same state.
        /// </summary>
        public ProcessSets(string workflowLogConnectionString, string workflowConnectionString)
            : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString), HelperFunctions.CreateDacSettings(workflowConnectionString))
        {
        }
        private List<ProcessSet> _list = new List<ProcessSet>();

        public ProcessSets(DacSettings workflowLogDacSettings, DacSettings workflowDacSettings) : base()
        {
            _workflowLogDacSettings = workflowLogDacSettings;
            _workflowDacSettings = workflowDacSettings;
        }

        public void Add(ProcessSet item)
        {
            _list.Add(item);
        }
        /// <summary>
        /// Removes the first item equal to the argument; an item not in the list is ignored without
        /// error.
        /// </summary>
        public void Remove(ProcessSet item)
        {
            _list.Remove(item);
        }

        /// <summary>
        /// Read-only positional access; an index below zero or not below the item count throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public ProcessSet this[int i]
        {
            get
            {
                return _list[i];
            }
        }

        /// <summary>
        /// Builds, parameterises and runs the report query on the workflow log connection, turning
        /// each row into a ProcessSet; no rows gives an empty collection.
        /// </summary>
        public ProcessSets GetProcessSets(string user, Dictionary<string, string> filter, string filterString, string containers)
        {
            ProcessSets objProcessSets = new ProcessSets(_workflowLogDacSettings, _workflowDacSettings);
            // The resource name must match the embedded resource exactly, otherwise
            // GetManifestResourceStream returns null and no report definition can be loaded.
            XmlDocument doc = SourceCode.Xml.XmlExtensions.CreateXmlDocument(this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.AllProcSet.xml"), false);

            DacCommand cmd = null;
            // A null or empty filterString picks the overload of GetReportQuery without it.
            if (!string.IsNullOrEmpty(filterString))
            {
                cmd = DacCommandExtensions.CreateCommand(_workflowLogDacSettings, HelperFunctions.GetReportQuery(doc, null, filter, filterString));
            }
            else
            {
                cmd = DacCommandExtensions.CreateCommand(_workflowLogDacSettings, HelperFunctions.GetReportQuery(doc, null, filter));
            }

            // These three values are bound before HelperFunctions.AddCommandParameters adds the
            // parameters that come from the report definition and filter.
            cmd.Parameters.AddWithValue("@User", user);
            cmd.Parameters.AddWithValue("@Proc", "None");
            cmd.Parameters.AddWithValue("@Containers", containers);

            HelperFunctions.AddCommandParameters(ref cmd, doc, filter);
            // Direct execution needs no database prefix, so the {0} slot that the SQL-text methods
            // fill with one is emptied here.
            cmd.CommandText = cmd.CommandText.Replace("{0}", "");
            // The reader is disposed by its own using block first, then the command when this
            // block ends.
            using (cmd)
            {
                using (System.Data.IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ProcessSet processSet = new ProcessSet();
                        // The column is read as text and parsed; a DBNull value gives an empty
                        // string, which int.Parse rejects with a FormatException.
                        processSet.ProcSetID = int.Parse(reader["ProcSetID"].ToString());
                        processSet.FullName = reader["FullName"].ToString();
                        processSet.ProcessName = reader["ProcessName"].ToString();
                        processSet.Folder = reader["Folder"].ToString();

                        objProcessSets.Add(processSet);
                    }
                }
            }
            return objProcessSets;
        }

        /// <summary>
        /// Returns the query text instead of running it; the parameters it needs are added to se as
        /// a side effect, so se must be passed to whatever runs the returned text.
        /// </summary>
        public string GetProcessSetsSQL(string user, Dictionary<string, string> filter, string filterString, SqlExecute se, string containers)
        {
            XmlDocument doc = SourceCode.Xml.XmlExtensions.CreateXmlDocument(this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.AllProcSet.xml"), false);
                        string query = string.Empty;
            if (!string.IsNullOrEmpty(filterString))
            {
                query = HelperFunctions.GetReportQuery(doc, null, filter, filterString);
            }
            else
            {
                query = HelperFunctions.GetReportQuery(doc, null, filter);
            }

            // A null user is sent as DBNull.Value so the parameter still exists with an SQL NULL
            // value.
            se.Parameters.Add(new SqlParameter("@User", (object)user ?? DBNull.Value));
            se.Parameters.Add(new SqlParameter("@Proc", "None"));
            se.Parameters.Add(new SqlParameter("@Containers", containers));
            string strLogSQL = string.Empty;
            // The prefix names the catalog and the dbo schema, adding the server when it differs;
            // with ServerName "S" and InitialCatalog "C" this gives "[S].[C].[dbo].".
            if (se.DifferentSQLServer == true)
            {
                strLogSQL = string.Format("[{0}].[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
            }
            else
            {
                // Only items {1} and {2} are used, so ServerName is ignored; with InitialCatalog
                // "C" the prefix is "[C].[dbo].".
                strLogSQL = string.Format("[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
            }
            HelperFunctions.AddSqlQueryParameters(ref se, doc, filter);
            // Every {0} in the query becomes the prefix; any other unescaped brace in the query
            // text makes string.Format throw a FormatException.
            query = string.Format(query, strLogSQL);
            // Empties the loaded report definition before the query text is returned.
            doc.RemoveAll();
            doc = null;
            return query;
        }

        /// <summary>
        /// Enumerates _list directly; adding or removing items during a foreach throws
        /// InvalidOperationException.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }
}
