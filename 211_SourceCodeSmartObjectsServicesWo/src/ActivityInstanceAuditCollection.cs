/*
 * Loads activity instance audit entries from the workflow log database, or builds the same query
 * for a SqlExecute. GetActivityInstanceAuditData reads the ActivityInstanceAudit query template
 * from an embedded XML resource and replaces the [SMALLER THAN] placeholder with <. It then adds
 * the filter, @User and @Containers parameters, runs the query and maps each row into an
 * ActivityInstanceAudit in a new collection. GetActivityInstanceAuditDataSQL prepares the same
 * text and parameters with a server and catalog prefix instead of running it. The collection wraps
 * a List with Add, Remove and enumeration.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Data.SqlClient;
using System.Collections;
using System.Data;
using SourceCode.Data.DacClient;
using SourceCode.Xml;
using SourceCode.Data;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    public class ActivityInstanceAuditCollection : IEnumerable
    {
        #region Database Settings

        DacSettings _workflowLogDacSettings;
        DacSettings _workflowDacSettings;
        #endregion

        /// <summary>
        /// Entries stay in the order they were added; Remove deletes only the first equal entry.
        /// </summary>
        private List<ActivityInstanceAudit> list = new List<ActivityInstanceAudit>();

        public ActivityInstanceAuditCollection(string workflowLogConnectionString, string workflowConnectionString) : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString), HelperFunctions.CreateDacSettings(workflowConnectionString))
        {
        }
        public ActivityInstanceAuditCollection(DacSettings workflowLogDacSettings, DacSettings workflowDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
            _workflowDacSettings = workflowDacSettings;
        }

        /// <summary>
        /// Returns a new collection built from the result rows and leaves this instance's entries
        /// untouched; no rows gives an empty collection.
        /// </summary>
        public ActivityInstanceAuditCollection GetActivityInstanceAuditData(string user, Dictionary<string, string> filter, string containers)
        {
            ActivityInstanceAuditCollection actDestDataAuditList = new ActivityInstanceAuditCollection(_workflowLogDacSettings, _workflowDacSettings);
            try
            {
                // Retrieves the XML query invoked.
                XmlDocument document = GetType().Assembly.GetManifestResourceStream(@"SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ActivityInstanceAudit.xml").CreateXmlDocument();

                // Apply the extend replace strings to the query placeholders (or search keys).
                string[,] extendedReplaceStrings = new string[1, 2];
                // The template writes the less-than operator as this placeholder, and
                // GetReportQuery swaps in the real symbol.
                extendedReplaceStrings[0, 0] = "[SMALLER THAN]";
                extendedReplaceStrings[0, 1] = "<";

                // Query the database.
                DataTable result = new DataTable("result");
                DacCommand cmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(document, extendedReplaceStrings, filter), CommandType.Text);

                HelperFunctions.AddCommandParameters(ref cmd, document, filter);

                cmd.Parameters.AddWithValue("@User", user);
                cmd.Parameters.AddWithValue("@Containers", containers);
                // Removes the {0} slot that the SQL variant fills with a server and catalog
                // prefix, so names resolve in the connection's own database.
                cmd.CommandText = cmd.CommandText.Replace("{0}", "");

                using (cmd)
                {
                    result = cmd.ExecuteDataTable();
                }

                if (result.Rows.Count > 0)
                {
                    foreach (DataRow row in result.Rows)
                    {
                        ActivityInstanceAudit actInstAudit = new ActivityInstanceAudit();
                        actInstAudit.ProcName = row["ProcName"].ToString();
                        // ProcInstID and ActInstID must be non-null integers: DBNull becomes an
                        // empty string and Convert.ToInt32 throws FormatException.
                        actInstAudit.ProcInstID = Convert.ToInt32(row["ProcInstID"].ToString());
                        actInstAudit.ActInstID = Convert.ToInt32(row["ActInstID"].ToString());
                        actInstAudit.ActName = row["ActName"].ToString();
                        actInstAudit.AuditDescription = row["AuditDescription"].ToString();
                        // The Date column must be a non-null DateTime for the cast to succeed.
                        actInstAudit.Date = HelperFunctions.CorrectMilliseconds((DateTime)row["Date"]);
                        actInstAudit.Folio = row["Folio"].ToString();
                        actInstAudit.UserName = row["UserName"].ToString();

                        actDestDataAuditList.Add(actInstAudit);
                    }
                }

                return actDestDataAuditList;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Runs nothing: it fills se with parameters and returns the formatted query text, and
        /// se.SqlQuery is not set here.
        /// </summary>
        public string GetActivityInstanceAuditDataSQL(string user, Dictionary<string, string> filter, string filterString, SourceCode.SmartObjects.Services.ServiceSDK.Objects.SqlExecute se, string containers)
        {
            new ActivityInstanceAuditCollection("", "");
            try
            {
                // Retrieves the XML query invoked.
                XmlDocument document = GetType().Assembly.GetManifestResourceStream(@"SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ActivityInstanceAudit.xml").CreateXmlDocument();

                // Apply the extend replace strings to the query placeholders (or search keys).
                string[,] extendedReplaceStrings = new string[1, 2];
                extendedReplaceStrings[0, 0] = "[SMALLER THAN]";
                extendedReplaceStrings[0, 1] = "<";

                // Query the database.
                string queryString = null;
                // A null or empty filterString uses the overload driven by the filter dictionary
                // alone.
                if (!String.IsNullOrEmpty(filterString))
                    queryString = HelperFunctions.GetReportQuery(document, extendedReplaceStrings, filter, filterString);
                else
                    queryString = HelperFunctions.GetReportQuery(document, extendedReplaceStrings, filter);

                // A null user is sent as DBNull.Value so the parameter is still supplied.
                se.Parameters.Add(new SqlParameter("@User", (object)user ?? DBNull.Value));
                se.Parameters.Add(new SqlParameter("@Containers", containers));

                String serverSchema = String.Empty;
                // With ServerName S and InitialCatalog K the prefix is [S].[K].[dbo]. for a
                // different server, and otherwise [K].[dbo]. without the server.
                if (se.DifferentSQLServer)
                    serverSchema = string.Format("[{0}].[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                else
                    serverSchema = string.Format("[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");

                // Fills the {0} slot; any other unescaped brace in the template would make
                // string.Format throw FormatException.
                queryString = string.Format(queryString, serverSchema);
                HelperFunctions.AddSqlQueryParameters(ref se, document, filter);

                document.RemoveAll();
                document = null;

                return queryString;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void Add(ActivityInstanceAudit actInstAudit)
        {
            list.Add(actInstAudit);
        }

        public void Remove(ActivityInstanceAudit actInstAudit)
        {
            list.Remove(actInstAudit);
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }
}
