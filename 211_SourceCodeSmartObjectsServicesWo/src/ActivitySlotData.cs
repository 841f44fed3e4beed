/*
 * Loads activity slot data field values from the workflow log, keyed by slot, activity instance
 * and process instance IDs. GetActivitySlotData runs the AllActivitySlotData.xml report through
 * the stored settings and maps each row to a new ActivitySlotData. GetActivitySlotDataSQL returns
 * the same query text and adds its parameters to a caller's SqlExecute instead. Both build the
 * query from the embedded report XML and the filter, then add @User, @Proc set to "None" and
 * @Containers alongside the filter parameters. The {0} placeholder is blanked when the query runs
 * directly and filled with a bracketed prefix when it is returned as SQL.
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
    public class ActivitySlotData
    {
        /// <summary>
        /// Connection settings used to run the query; they are also copied into the result
        /// collection and into each row object.
        /// </summary>
        private DacSettings _workflowLogDacSettings;
        private Int32 _actInstSlotID;
        private Int32 _actInstID;
        private Int32 _procInstID;
        private string _destination;
        private string _dataName;
        private string _dataValue;

        /// <summary>
        /// Creates DacSettings from the connection string via HelperFunctions, then chains to the
        /// settings constructor.
        /// </summary>
        public ActivitySlotData(string workflowLogConnectionString):this(HelperFunctions.CreateDacSettings(workflowLogConnectionString)){}
        public ActivitySlotData(DacSettings workflowLogDacSettings)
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
        public Int32 ActivityInstanceSlotID
        {
            get { return _actInstSlotID; }
            set { _actInstSlotID = value; }
        }

        /// <summary>
        /// Returns a collection with one item per row, or an empty collection when the report
        /// returns no rows. Errors come back as a new Exception that carries only the original
        /// message.
        /// </summary>
        public ActivitySlotDataCollection GetActivitySlotData(string user, Dictionary<string, string> filter, string containers)
        {
            var aDataCollection = new ActivitySlotDataCollection(_workflowLogDacSettings);

            try
            {
                //Load the constant query
                var xmldoc = XmlExtensions.CreateXmlDocument(GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.AllActivitySlotData.xml"), false);
                var adTable = new DataTable("result");
                // No filter string is taken here, so the three-argument GetReportQuery builds the
                // query from the filter dictionary alone.
                var query = HelperFunctions.GetReportQuery(xmldoc, null, filter);

                DacCommand command = _workflowLogDacSettings.CreateCommand(query, CommandType.Text);
                // The helper adds the filter parameters defined by the report XML; passing by ref
                // lets it work on this command.
                HelperFunctions.AddCommandParameters(ref command, xmldoc, filter);
                command.Parameters.AddWithValue("@User", user);
                command.Parameters.AddWithValue("@Proc", "None");
                command.Parameters.AddWithValue("@Containers", containers);

                // Removes the {0} prefix slot, leaving unqualified names for the workflow log
                // connection to resolve.
                command.CommandText = command.CommandText.Replace("{0}", "");

                // Disposes the command right after ExecuteDataTable; the loop below reads only the
                // returned table.
                using (command)
                {
                    adTable = command.ExecuteDataTable();
                }

                //Fill out the collection with all the relevant information
                if (adTable.Rows.Count > 0)
                {
                    foreach (DataRow dr in adTable.Rows)
                    {
                        var aData = new ActivitySlotData(_workflowLogDacSettings);

                        // Int32.Parse on the string form throws FormatException for a NULL ID,
                        // which prints as an empty string, or for a non-numeric one.
                        aData.ActivityInstanceSlotID = Int32.Parse(dr["ActivityInstanceSlotID"].ToString());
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
        /// Builds the report as SQL text for a caller-supplied SqlExecute. The parameters are
        /// appended to se, and the returned query still has to be run through it.
        /// </summary>
        public string GetActivitySlotDataSQL(string user, Dictionary<string, string> filter, string filterString, SqlExecute se, string containers)
        {
            try
            {
                //Load the constant query
                var xmldoc = XmlExtensions.CreateXmlDocument(GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.AllActivitySlotData.xml"), false);

                var query = string.Empty;

                // A non-empty filterString uses the four-argument overload; otherwise only the
                // filter dictionary shapes the query.
                if (!string.IsNullOrEmpty(filterString))
                    query = HelperFunctions.GetReportQuery(xmldoc, null, filter, filterString);
                else
                    query = HelperFunctions.GetReportQuery(xmldoc, null, filter);

                // user may be null and is then bound as DBNull.Value. @Proc is fixed to "None",
                // and containers is bound as given.
                se.Parameters.Add(new SqlParameter("@User", (object)user ?? DBNull.Value));
                se.Parameters.Add(new SqlParameter("@Proc", "None"));
                se.Parameters.Add(new SqlParameter("@Containers", containers));

                #region replace parameters
                var sqlServer = String.Empty;

                // Prefix example: server "S" and catalog "L" give "[S].[L].[dbo]." when
                // se.DifferentSQLServer is true and "[L].[dbo]." when it is false.
                if (se.DifferentSQLServer)
                    sqlServer = String.Format("[{0}].[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                else
                    sqlServer = String.Format("[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");

                // replace the server placeholder
                query = String.Format(query, sqlServer);

                #endregion

                //Add the filter parameters
                HelperFunctions.AddSqlQueryParameters(ref se, xmldoc, filter);

                // Cleared only after AddSqlQueryParameters has read the filter definitions from
                // the document.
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
