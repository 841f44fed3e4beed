/*
 * A list of ActivityInstanceXMLAudit records, plus a loader that reads them from the workflow log.
 * GetActivityInstanceXMLAudit loads the embedded ActivityInstanceXMLAudit.xml report and builds
 * its query from the filter and filter string. It then runs the query through the workflow log
 * settings and streams each row into a new collection. GetActivityInstanceXMLAuditSQL builds the
 * same query as text for a caller's SqlExecute, filling the {0} prefix placeholder and adding the
 * parameters there. The collection itself wraps a List and exposes an indexer, Add, Remove and a
 * non-generic enumerator.
 */
using SourceCode.Xml;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using SourceCode.Data;
using SourceCode.Data.DacClient;
using System.Xml;

using System.Data.SqlClient;

using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    public class ActivityInstanceXMLAuditCollection : IEnumerable
    {
        private DacSettings _workflowLogDacSettings;
        /// <summary>
        /// Second set of connection settings taken by the constructors. The loader and the SQL
        /// builder here use only the workflow log settings.
        /// </summary>
        private DacSettings _workflowDacSettings;

        /// <summary>
        /// The index goes straight to the list, so an index outside 0 to Count-1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public ActivityInstanceXMLAudit this[int index]
        {
            get { return (_list[index]); }
        }

        private List<ActivityInstanceXMLAudit> _list = new List<ActivityInstanceXMLAudit>();

        /// <summary>
        /// Leaves both settings null. GetActivityInstanceXMLAudit builds its result this way, so
        /// the collections it returns carry no connection settings.
        /// </summary>
        public ActivityInstanceXMLAuditCollection() { }
        public ActivityInstanceXMLAuditCollection(string workflowLogConnectionString, string workflowConnectionString) : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString), HelperFunctions.CreateDacSettings(workflowConnectionString)) { }
        public ActivityInstanceXMLAuditCollection(DacSettings workflowLogDacSettings, DacSettings workflowDacSettings): this()
        {
            _workflowLogDacSettings = workflowLogDacSettings;
            _workflowDacSettings = workflowDacSettings;
        }

        /// <summary>
        /// Returns a new collection rather than filling this one; this instance only supplies the
        /// connection settings. Unlike the SQL variant, it always passes the filter string on, even
        /// when it is empty.
        /// </summary>
        public ActivityInstanceXMLAuditCollection GetActivityInstanceXMLAudit(String user, Dictionary<string, string> filter, string filterString, string containers)
        {
            var xmldoc = new XmlDocument();
            var aiCollection = new ActivityInstanceXMLAuditCollection();
            try
            {
                //Load the constant query
                xmldoc.LoadXmlDocument(GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ActivityInstanceXMLAudit.xml"), false);
                var query = HelperFunctions.GetReportQuery(xmldoc, null, filter, filterString);

                DacCommand command = _workflowLogDacSettings.CreateCommand(query, System.Data.CommandType.Text);
                HelperFunctions.AddCommandParameters(ref command, xmldoc, filter);
                command.Parameters.AddWithValue("@User", user);
                command.Parameters.AddWithValue("@Containers", containers);

                // Blanks the {0} object-name prefix so the query runs against the database of this
                // connection.
                command.CommandText = command.CommandText.Replace("{0}", "");

                using (command)
                {
                    // Rows are read one at a time from a reader. The reader and then the command
                    // are disposed before the collection is returned.
                    using (IDataReader dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var aiAudit = new ActivityInstanceXMLAudit();

                            aiAudit.ProcName = dr["ProcName"].ToString();
                            // Values go through ToString first, so a NULL column becomes an empty
                            // string and Convert.ToInt32 or Convert.ToDateTime throws
                            // FormatException. Dates are parsed using the current culture.
                            aiAudit.ProcInstID = Convert.ToInt32(dr["ProcInstID"].ToString());
                            aiAudit.ActInstID = Convert.ToInt32(dr["ActInstID"].ToString());
                            aiAudit.Name = dr["Name"].ToString();
                            aiAudit.Folio = dr["Folio"].ToString();
                            aiAudit.UserName = dr["UserName"].ToString();
                            aiAudit.Location = dr["Location"].ToString();
                            aiAudit.Value = dr["Value"].ToString();
                            aiAudit.Date = Convert.ToDateTime(dr["Date"].ToString());
                            aiCollection.Add(aiAudit);
                        }
                    }
                }
                return aiCollection;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Runs on both success and failure, clearing the loaded report document.
                if (xmldoc != null)
                {
                    xmldoc.RemoveAll();
                    xmldoc = null;
                }
            }
        }

        public String GetActivityInstanceXMLAuditSQL(String user, Dictionary<string, string> filter, string filterString, SqlExecute se, string containers)
        {
            var xmldoc = new XmlDocument();
            try
            {
                //Load the constant query
                xmldoc.LoadXmlDocument(GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ActivityInstanceXMLAudit.xml"), false);
                var query = string.Empty;

                if (!string.IsNullOrEmpty(filterString))
                    query = HelperFunctions.GetReportQuery(xmldoc, null, filter, filterString);
                else
                    query = HelperFunctions.GetReportQuery(xmldoc, null, filter);

                // A null user is bound as DBNull.Value; containers is bound as given.
                se.Parameters.Add(new SqlParameter("@User", (object)user ?? DBNull.Value));
                se.Parameters.Add(new SqlParameter("@Containers", containers));

                #region replace parameters
                var sqlServer = String.Empty;

                // The same server gives "[catalog].[dbo]."; a different server puts the server
                // name in front, for example "[S].[L].[dbo].".
                if (se.DifferentSQLServer)
                    sqlServer = String.Format("[{0}].[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                else
                    sqlServer = String.Format("[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");

                // replace the server placeholder
                query = String.Format(query, sqlServer);

                #endregion

                //Add the filter parameters
                HelperFunctions.AddSqlQueryParameters(ref se, xmldoc, filter);

                return query;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (xmldoc != null)
                {
                    xmldoc.RemoveAll();
                    xmldoc = null;
                }
            }
        }

        /// <summary>
        /// Appends the item without checking for duplicates or null.
        /// </summary>
        public void Add(ActivityInstanceXMLAudit item)
        {
            _list.Add(item);
        }

        public void Remove(ActivityInstanceXMLAudit item)
        {
            // List.Remove drops only the first equal item and does nothing if none matches.
            _list.Remove(item);
        }

        /// <summary>
        /// The enumerator is non-generic, so each item comes back as object unless the foreach
        /// variable is typed.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }
}
