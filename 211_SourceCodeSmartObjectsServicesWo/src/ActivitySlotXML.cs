/*
 * Loads activity slot XML field values from the workflow log: the name and value of each XML field
 * per slot, activity instance and process instance. GetActivitySlotXML runs the
 * AllActivitySlotXML.xml report through the stored settings and turns each returned row into an
 * ActivitySlotXML. GetActivitySlotXMLSQL instead returns the query text and puts the parameters on
 * a caller's SqlExecute. Both add @User, @Proc fixed to "None", @Containers and the filter
 * parameters defined in the report XML. The {0} prefix placeholder is emptied for direct runs and
 * filled with a bracketed catalog or server prefix for returned SQL.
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
    public class ActivitySlotXML
    {
        /// <summary>
        /// Settings the direct query runs through; they are also handed to the result collection
        /// and to every row object.
        /// </summary>
        private DacSettings _workflowLogDacSettings;
        private Int32 _actInstSlotID;
        private Int32 _actInstID;
        private Int32 _procInstID;
        private string _destination;
        private string _xmlName;
        private string _xmlValue;

        /// <summary>
        /// Converts the connection string to DacSettings through HelperFunctions, then delegates to
        /// the settings constructor.
        /// </summary>
        public ActivitySlotXML(string workflowLogConnectionString):this(HelperFunctions.CreateDacSettings(workflowLogConnectionString)){}
        public ActivitySlotXML(DacSettings workflowLogDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
        }

        public string XMLValue
        {
            get { return _xmlValue; }
            set { _xmlValue = value; }
        }
        public string XMLName
        {
            get { return _xmlName; }
            set { _xmlName = value; }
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
        /// Runs the report and returns one ActivitySlotXML per row. With no rows the collection is
        /// simply empty. Any error is rethrown as a new Exception carrying only its message.
        /// </summary>
        public ActivitySlotXMLCollection GetActivitySlotXML(string user, Dictionary<string, string> filter, string containers)
        {
            var aXmlCollection = new ActivitySlotXMLCollection(_workflowLogDacSettings);

            try
            {
                //Load the constant query
                var xmldoc = XmlExtensions.CreateXmlDocument(GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.AllActivitySlotXML.xml"), false);
                var adTable = new DataTable("result");
                // Only the filter dictionary shapes this query; no filter string is accepted on
                // the direct path.
                var query = HelperFunctions.GetReportQuery(xmldoc, null, filter);

                DacCommand command = _workflowLogDacSettings.CreateCommand(query, CommandType.Text);
                // Adds the report's filter parameters to the command, which is passed by ref so
                // the helper can change it.
                HelperFunctions.AddCommandParameters(ref command, xmldoc, filter);
                command.Parameters.AddWithValue("@User", user);
                command.Parameters.AddWithValue("@Proc", "None");
                command.Parameters.AddWithValue("@Containers", containers);

                // The {0} placeholder becomes empty here, so table names stay unqualified and
                // resolve in the database of this connection.
                command.CommandText = command.CommandText.Replace("{0}", "");

                // The command is disposed once the DataTable has been returned; the rows are read
                // afterwards.
                using (command)
                {
                    adTable = command.ExecuteDataTable();
                }

                //Fill out the collection with all the relevant information
                if (adTable.Rows.Count > 0)
                {
                    foreach (DataRow dr in adTable.Rows)
                    {
                        var aXml = new ActivitySlotXML(_workflowLogDacSettings);

                        // The ID columns are parsed from strings, so a NULL value, which prints as
                        // empty, or a non-numeric one throws FormatException.
                        aXml.ActivityInstanceSlotID = Int32.Parse(dr["ActivityInstanceSlotID"].ToString());
                        aXml.ActivityInstanceID = Int32.Parse(dr["ActivityInstanceID"].ToString());
                        aXml.ProcessInstanceID = Int32.Parse(dr["ProcessInstanceID"].ToString());
                        aXml.Destination = dr["Destination"].ToString();
                        aXml.XMLName = dr["XMLName"].ToString();
                        aXml.XMLValue = dr["XMLValue"].ToString();

                        aXmlCollection.Add(aXml);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return aXmlCollection;
        }

        /// <summary>
        /// Produces the report as SQL text for the caller's SqlExecute. Nothing runs here; the
        /// parameters are appended to se for the caller to execute with.
        /// </summary>
        public string GetActivitySlotXMLSQL(string user, Dictionary<string, string> filter, string filterString, SqlExecute se, string containers)
        {
            try
            {
                //Load the constant query
                var xmldoc = XmlExtensions.CreateXmlDocument(GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.AllActivitySlotXML.xml"), false);

                var query = string.Empty;

                // Picks the four-argument GetReportQuery only when filterString has content; null
                // or empty falls back to the dictionary-only form.
                if (!string.IsNullOrEmpty(filterString))
                    query = HelperFunctions.GetReportQuery(xmldoc, null, filter, filterString);
                else
                    query = HelperFunctions.GetReportQuery(xmldoc, null, filter);

                // A null user becomes DBNull.Value; the other two parameters are bound as passed.
                se.Parameters.Add(new SqlParameter("@User", (object)user ?? DBNull.Value));
                se.Parameters.Add(new SqlParameter("@Proc", "None"));
                se.Parameters.Add(new SqlParameter("@Containers", containers));
                
                #region replace parameters
                var sqlServer = String.Empty;

                // Example: server "S" and catalog "L" yield "[S].[L].[dbo]." across servers and
                // "[L].[dbo]." on the same server, because the second format string skips {0}.
                if (se.DifferentSQLServer)
                    sqlServer = String.Format("[{0}].[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                else
                    sqlServer = String.Format("[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");

                // replace the server placeholder
                query = String.Format(query, sqlServer);

                #endregion

                //Add the filter parameters
                HelperFunctions.AddSqlQueryParameters(ref se, xmldoc, filter);

                // Clearing has to wait until AddSqlQueryParameters has read the filter definitions
                // from the document.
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
