/*
 * Loads activity destination XML field values from the workflow log, one XML name and value per
 * destination, activity instance and process instance. GetActivityXML runs the AllActivityXML.xml
 * report through the stored settings and builds one ActivityXML per row. GetActivityXMLSQL returns
 * the query as text and loads the parameters onto a caller's SqlExecute. In both cases the query
 * comes from the embedded report XML and the filter, with @User, @Proc set to "None" and
 * @Containers added. The {0} prefix in the template is dropped for direct runs and filled with a
 * bracketed prefix for returned SQL.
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
    public class ActivityXML
    {
        /// <summary>
        /// Workflow log settings; GetActivityXML runs its command through them and passes them to
        /// the collection and to each ActivityXML it creates.
        /// </summary>
        private DacSettings _workflowLogDacSettings;
        private Int32 _actInstDestID;
        private Int32 _actInstID;
        private Int32 _procInstID;
        private string _destination;
        private string _xmlName;
        private string _xmlValue;

        /// <summary>
        /// Creates DacSettings from the connection string with HelperFunctions, then calls the
        /// settings constructor.
        /// </summary>
        public ActivityXML(string workflowLogConnectionString):this(HelperFunctions.CreateDacSettings(workflowLogConnectionString)){}
        public ActivityXML(DacSettings workflowLogDacSettings)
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
        public Int32 ActivityInstanceDestinationID
        {
            get { return _actInstDestID; }
            set { _actInstDestID = value; }
        }

        /// <summary>
        /// Returns a collection of ActivityXML items, one per report row, or an empty one for no
        /// rows. Any exception is replaced by a new Exception holding only the original message.
        /// </summary>
        public ActivityXMLCollection GetActivityXML(string user, Dictionary<string, string> filter, string containers)
        {
            var aXmlCollection = new ActivityXMLCollection(_workflowLogDacSettings);

            try
            {
                //Load the constant query
                var xmldoc = XmlExtensions.CreateXmlDocument(GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.AllActivityXML.xml"), false);
                var adTable = new DataTable("result");
                // The three-argument overload with a null second argument builds the query from
                // the filter dictionary only.
                var query = HelperFunctions.GetReportQuery(xmldoc, null, filter);

                DacCommand command = _workflowLogDacSettings.CreateCommand(query, CommandType.Text);
                // Adds the filter parameters that the report XML defines for the keys in filter;
                // the ref lets the helper work on this command.
                HelperFunctions.AddCommandParameters(ref command, xmldoc, filter);
                command.Parameters.AddWithValue("@User", user);
                command.Parameters.AddWithValue("@Proc", "None");
                command.Parameters.AddWithValue("@Containers", containers);

                // Empties the {0} prefix so object names resolve in the database the workflow log
                // connection opens.
                command.CommandText = command.CommandText.Replace("{0}", "");

                // The table is filled and the command disposed before any row is mapped.
                using (command)
                {
                    adTable = command.ExecuteDataTable();
                }

                //Fill out the collection with all the relevant information
                if (adTable.Rows.Count > 0)
                {
                    foreach (DataRow dr in adTable.Rows)
                    {
                        var aXml = new ActivityXML(_workflowLogDacSettings);

                        // Each ID is parsed from ToString output, so a NULL, which shows as an
                        // empty string, or a non-numeric value raises FormatException.
                        aXml.ActivityInstanceDestinationID = Int32.Parse(dr["ActivityInstanceDestinationID"].ToString());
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
        /// Returns the report query as SQL text and adds its parameters to se, which the caller
        /// then uses to execute it.
        /// </summary>
        public string GetActivityXMLSQL(string user, Dictionary<string, string> filter, string filterString, SqlExecute se, string containers)
        {
            var fieldDefCollection = new ActivityXMLCollection(string.Empty);
            try
            {
                //Load the constant query
                var xmldoc = XmlExtensions.CreateXmlDocument(GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.AllActivityXML.xml"), false);
                var query = string.Empty;

                // A non-empty filterString is merged in through the four-argument overload;
                // otherwise only the filter dictionary is used.
                if (!string.IsNullOrEmpty(filterString))
                    query = HelperFunctions.GetReportQuery(xmldoc, null, filter, filterString);
                else
                    query = HelperFunctions.GetReportQuery(xmldoc, null, filter);
                
                // Binds a null user as DBNull.Value; @Proc is always "None".
                se.Parameters.Add(new SqlParameter("@User", (object)user ?? DBNull.Value));
                se.Parameters.Add(new SqlParameter("@Proc", "None"));
                se.Parameters.Add(new SqlParameter("@Containers", containers));

                #region replace parameters
                var sqlServer = String.Empty;

                // With server "S" and catalog "L", the prefix is "[S].[L].[dbo]." when
                // se.DifferentSQLServer is set and "[L].[dbo]." when it is not.
                if (se.DifferentSQLServer)
                    sqlServer = String.Format("[{0}].[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                else
                    sqlServer = String.Format("[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");

                // replace the server placeholder
                query = String.Format(query, sqlServer);

                #endregion

                //Add the filter parameters
                HelperFunctions.AddSqlQueryParameters(ref se, xmldoc, filter);

                // Cleared only after AddSqlQueryParameters, which still needs the filter
                // definitions in the document.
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
