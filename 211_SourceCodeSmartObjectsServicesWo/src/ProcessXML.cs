/*
 * Lists the XML field values stored for process instances, read from the workflow log database.
 * ProcessXML is both a single row (instance ID, process name, XML field name and value) and the
 * entry point for the query, holding only the log DacSettings. GetProcessXML runs the embedded
 * AllProcessXML.xml report definition and fills a ProcessXMLCollection. GetProcessXMLSQL returns
 * the query text and adds its parameters to a caller's SqlExecute. Both methods rethrow any
 * failure as a new Exception carrying only the original message.
 */
using System;
using System.Collections.Generic;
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
    /// Rows created by GetProcessXML receive the same DacSettings as the instance that ran the
    /// query.
    /// </summary>
    public class ProcessXML
    {
        DacSettings _workflowLogDacSettings;
        private string _processName;
        private int _processInstanceID;
        private string _xmlName;
        private string _xmlValue;


        /// <summary>
        /// Converts the connection string with HelperFunctions.CreateDacSettings and chains to the
        /// DacSettings constructor.
        /// </summary>
        public ProcessXML(string workflowLogConnectionString)
            : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString))
        {
        }
        public ProcessXML(DacSettings workflowLogDacSettings)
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

        public int ProcessInstanceID
        {
            get { return _processInstanceID; }
            set { _processInstanceID = value; }
        }

        public string ProcessName
        {
            get { return _processName; }
            set { _processName = value; }
        }


        /// <summary>
        /// Runs the query directly without a filterString and maps every result row to a
        /// ProcessXML; no rows gives an empty collection.
        /// </summary>
        public ProcessXMLCollection GetProcessXML(string user, Dictionary<string, string> filter, string containers)
        {

            ProcessXMLCollection objProcessXMLCollection = new ProcessXMLCollection(_workflowLogDacSettings);
            try
            {
                XmlDocument xmlDoc = SourceCode.Xml.XmlExtensions.CreateXmlDocument(this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.AllProcessXML.xml"), false);
                DataTable response = new DataTable("result");

                DacCommand cmd = DacCommandExtensions.CreateCommand(_workflowLogDacSettings, HelperFunctions.GetReportQuery(xmlDoc, null, filter));
                // @User, @Proc set to "None" and @Containers are bound before the definition and
                // filter parameters that AddCommandParameters adds.
                cmd.Parameters.AddWithValue("@User", user);
                cmd.Parameters.AddWithValue("@Proc", "None");
                cmd.Parameters.AddWithValue("@Containers", containers);

                HelperFunctions.AddCommandParameters(ref cmd, xmlDoc, filter);
                // Direct execution leaves the {0} database-prefix slot empty.
                cmd.CommandText = cmd.CommandText.Replace("{0}", "");
                using (cmd)
                {
                    response = cmd.ExecuteDataTable();

                }

                if (response.Rows.Count > 0)
                {
                    foreach (DataRow row in response.Rows)
                    {
                        ProcessXML objProcessXML = new ProcessXML(_workflowLogDacSettings);
                        // A DBNull instance ID becomes an empty string, which int.Parse rejects
                        // with a FormatException.
                        objProcessXML.ProcessInstanceID = int.Parse(row["ProcessInstanceID"].ToString());
                        objProcessXML.ProcessName = row["ProcessName"].ToString();
                        objProcessXML.XMLName = row["XMLName"].ToString();
                        // The XML field value is kept as the raw text returned by the query.
                        objProcessXML.XMLValue = row["XMLValue"].ToString();

                        objProcessXMLCollection.Add(objProcessXML);
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows as a plain Exception with the same message, so callers cannot catch by
                // the original exception type or reach it as an inner exception.
                throw new Exception(ex.Message);
            }
            return objProcessXMLCollection;
        }

        /// <summary>
        /// Returns the query text for the caller's SqlExecute; the parameters are added to se, so
        /// se must run the returned text.
        /// </summary>
        public string GetProcessXMLSQL(string user, Dictionary<string, string> filter, string filterString, SqlExecute se, string containers)
        {

            ProcessXMLCollection objProcessXMLCollection = new ProcessXMLCollection("");
            string query = string.Empty;
            try
            {
                XmlDocument xmlDoc = SourceCode.Xml.XmlExtensions.CreateXmlDocument(this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.AllProcessXML.xml"), false);


                if (!string.IsNullOrEmpty(filterString))
                {
                    query = HelperFunctions.GetReportQuery(xmlDoc, null, filter, filterString);
                }
                else
                {
                    query = HelperFunctions.GetReportQuery(xmlDoc, null, filter);
                }

                // A null user is sent as DBNull.Value; @Proc is fixed to "None" as in
                // GetProcessXML.
                se.Parameters.Add(new SqlParameter("@User", (object)user ?? DBNull.Value));
                se.Parameters.Add(new SqlParameter("@Proc", "None"));
                se.Parameters.Add(new SqlParameter("@Containers", containers));
                string strLogSQL = string.Empty;
                // With DifferentSQLServer set, the prefix names the server too: "[S].[C].[dbo]."
                // for ServerName "S" and InitialCatalog "C"; otherwise it is "[C].[dbo].".
                if (se.DifferentSQLServer == true)
                {
                    strLogSQL = string.Format("[{0}].[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                }
                else
                {
                    strLogSQL = string.Format("[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                }
                // Every {0} in the query text becomes that prefix.
                query = string.Format(query, strLogSQL);

                HelperFunctions.AddSqlQueryParameters(ref se, xmlDoc, filter);
                xmlDoc.RemoveAll();
                xmlDoc = null;
                return query;
            }
            catch (Exception ex)
            {
                // Failures are rethrown as a plain Exception with the original message, as in
                // GetProcessXML.
                throw new Exception(ex.Message);
            }
            
        }
    }

}
