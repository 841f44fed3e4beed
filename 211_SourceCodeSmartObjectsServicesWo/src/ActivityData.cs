/*
 * Loads activity destination data field values from the workflow log in one of two ways: it runs
 * the AllActivityData.xml report query itself, or it returns that query's SQL text for a caller to
 * run. Both paths read the embedded report XML and ask HelperFunctions to build the query from it
 * and the filter. Both then add the filter parameters and the fixed @User, @Proc and @Containers
 * parameters. The query text has a {0} placeholder for an object-name prefix: the direct path
 * blanks it, and the SQL path fills it with a bracketed catalog or server prefix. Each result row
 * becomes one ActivityData that carries the same connection settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using SourceCode.Data;
using SourceCode.Data.DacClient;
using SourceCode.Xml;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    public class ActivityData
    {
        /// <summary>
        /// Workflow log connection settings. GetActivityData runs its command through them and
        /// hands them on to the result collection and to every row object it builds.
        /// </summary>
        private DacSettings _workflowLogDacSettings;
        private Int32 _actInstDestID;
        private Int32 _actInstID;
        private Int32 _procInstID;
        private string _destination;
        private string _dataName;
        private string _dataValue;

        /// <summary>
        /// Turns the connection string into DacSettings through HelperFunctions, then chains to the
        /// settings constructor.
        /// </summary>
        public ActivityData(string workflowLogConnectionString):this(HelperFunctions.CreateDacSettings(workflowLogConnectionString)){}
        public ActivityData(DacSettings workflowLogDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
        }

        public string DataValue
        {
            get { return _dataValue; }
            set { _dataValue = value; }
        }
        public string DataName
        {
            get { return _dataName; }
            set { _dataName = value; }
        }
        public string Destination
        {
            get { return _destination; }
            set { _destination = value; }
        }
        public Int32 ProcessInstanceID
        {
            get { return _procInstID; }
            set { _procInstID = value; }
        }
        public Int32 ActivityInstanceID
        {
            get { return _actInstID; }
            set { _actInstID = value; }
        }
        public Int32 ActivityInstanceDestinationID
        {
            get { return _actInstDestID; }
            set { _actInstDestID = value; }
        }

        /// <summary>
        /// Runs the report directly and returns one ActivityData per row. An empty result gives an
        /// empty collection, not null. Any failure reaches the caller as a plain Exception that
        /// carries only the original message.
        /// </summary>
        public ActivityDataCollection GetActivityData(string user, Dictionary<string, string> filter, string containers)
        {
            var aDataCollection = new ActivityDataCollection(_workflowLogDacSettings);

            try
            {
                //Load the constant query
                var xmldoc = XmlExtensions.CreateXmlDocument(GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.AllActivityData.xml"), false);
                var adTable = new DataTable("result");
                
                // The null second argument and the three-argument overload mean no extra filter
                // string is merged in on this path, unlike GetActivityDataSQL.
                var query = HelperFunctions.GetReportQuery(xmldoc, null, filter);

                DacCommand command = _workflowLogDacSettings.CreateCommand(query, System.Data.CommandType.Text);
                // Passed by ref so the helper can add the filter values defined in the report XML
                // to this command.
                HelperFunctions.AddCommandParameters(ref command, xmldoc, filter);
                command.Parameters.AddWithValue("@User", user);
                // On this path @Proc is always bound to the literal "None".
                command.Parameters.AddWithValue("@Proc", "None");
                command.Parameters.AddWithValue("@Containers", containers);

                // Blanks the {0} prefix slot, so a name written as {0}X in the template runs as
                // plain X against the database this connection points to.
                command.CommandText = command.CommandText.Replace("{0}", "");

                // The command is disposed as soon as the table is filled. The rows are then read
                // from the detached DataTable.
                using (command)
                {
                    adTable = command.ExecuteDataTable();
                }
                
                //Fill out the collection with all the relevant information
                if (adTable.Rows.Count > 0)
                {
                    foreach (DataRow dr in adTable.Rows)
                    {
                        var aData = new ActivityData(_workflowLogDacSettings);

                        // IDs are parsed from their string form. A NULL column prints as an empty
                        // string, so it throws FormatException, as does a non-numeric value; the
                        // catch below rewraps that error.
                        aData.ActivityInstanceDestinationID = Int32.Parse(dr["ActivityInstanceDestinationID"].ToString());
                        aData.ActivityInstanceID = Int32.Parse(dr["ActivityInstanceID"].ToString());
                        aData.ProcessInstanceID = Int32.Parse(dr["ProcessInstanceID"].ToString());
                        aData.Destination = dr["Destination"].ToString();
                        aData.DataName = dr["DataName"].ToString();
                        aData.DataValue = dr["DataValue"].ToString();

                        aDataCollection.Add(aData);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return aDataCollection;
        }

        /// <summary>
        /// Builds the same report query as text for a caller-owned SqlExecute and adds the
        /// parameters to se instead of running anything. The returned string still has to be
        /// executed through se.
        /// </summary>
        public string GetActivityDataSQL(string user, Dictionary<string, string> filter, string filterString, SqlExecute se, string containers)
        {
            var fieldDefCollection = new ActivityDataCollection(string.Empty);
            try
            {
                //Load the constant query
                var xmldoc = XmlExtensions.CreateXmlDocument(GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.AllActivityData.xml"), false);
                string query = null;

                // A non-empty filterString selects the four-argument GetReportQuery overload. A
                // null or empty one uses the filter dictionary alone.
                if (!string.IsNullOrEmpty(filterString))
                    query = HelperFunctions.GetReportQuery(xmldoc, null, filter, filterString);
                else
                    query = HelperFunctions.GetReportQuery(xmldoc, null, filter);

                // A null user is sent as DBNull.Value, because SqlParameter needs a database null
                // rather than a C# null.
                se.Parameters.Add(new SqlParameter("@User", (object)user ?? DBNull.Value));
                se.Parameters.Add(new SqlParameter("@Proc", "None"));
                se.Parameters.Add(new SqlParameter("@Containers", containers));
                
                #region replace parameters
                var sqlServer = String.Empty;

                // Example with se.ServerName "S" and se.InitialCatalog "L": the prefix is
                // "[S].[L].[dbo]." for a different server, and "[L].[dbo]." otherwise, where the
                // format string skips argument {0}.
                if (se.DifferentSQLServer)
                    sqlServer = String.Format("[{0}].[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                else
                    sqlServer = String.Format("[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");

                // replace the server placeholder
                query = String.Format(query, sqlServer);

                #endregion

                //Add the filter parameters
                HelperFunctions.AddSqlQueryParameters(ref se, xmldoc, filter);

                // The document is cleared only after AddSqlQueryParameters, because that call
                // still reads the filter definitions from it.
                xmldoc.RemoveAll();
                xmldoc = null;

                return query;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }
    }
}
