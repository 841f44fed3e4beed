/*
 * Loads activity destination data audit rows from the workflow log database, or builds the
 * equivalent SQL for a SqlExecute. GetActivityDestinationDataAudit reads the ActivityDataAudit
 * query template from an embedded XML resource and adds parameters from the filter plus the fixed
 * @User, @Proc and @Containers values. It then runs the query and maps each row to an
 * ActivityDataAudit in a new list. GetActivityDestinationDataAuditSQL prepares the same query with
 * a server and catalog prefix instead of running it. The list itself wraps a List with Add,
 * Remove, an index getter and enumeration.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Xml;
using SourceCode.Data;
using System.Collections;
using SourceCode.Data.DacClient;
using SourceCode.Xml;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    public class ActivityDataAuditList : IEnumerable
    {
        #region Database Settings

        DacSettings _workflowLogDacSettings;
        #endregion

        public ActivityDataAuditList(string workflowLogConnectionString) : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString))
        {
        }
        public ActivityDataAuditList(DacSettings workflowLogDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
        }

        /// <summary>
        /// Backing store kept in insertion order; Remove deletes only the first equal item.
        /// </summary>
        private List<ActivityDataAudit> _list = new List<ActivityDataAudit>();

        #region Class Methods
        /// <summary>
        /// Results go into a fresh list that shares these settings, so this instance's contents are
        /// neither read nor changed.
        /// </summary>
        public ActivityDataAuditList GetActivityDestinationDataAudit(string user, Dictionary<string, string> filter, string containers)
        {
            ActivityDataAuditList actDestDataAuditList = new ActivityDataAuditList(_workflowLogDacSettings);
            try
            {
                // Retrieves the XML query invoked.
                XmlDocument document = GetType().Assembly.GetManifestResourceStream(@"SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ActivityDataAudit.xml").CreateXmlDocument();

                DataTable result = new DataTable("result");
                // Only the filter dictionary shapes the query here, since this method takes no
                // filterString.
                DacCommand cmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(document, null, filter), CommandType.Text);

                HelperFunctions.AddCommandParameters(ref cmd, document, filter);

                cmd.Parameters.AddWithValue("@User", user);

                cmd.Parameters.AddWithValue("@Proc", "None");
                cmd.Parameters.AddWithValue("@Containers", containers);

                // Clears the {0} slot that the SQL variant fills with a server and catalog prefix,
                // so the names resolve in the connection's own database.
                cmd.CommandText = cmd.CommandText.Replace("{0}", "");

                using (cmd)
                {
                    result = cmd.ExecuteDataTable();
                }

                if (result.Rows.Count > 0)
                {
                    foreach (DataRow row in result.Rows)
                    {
                        ActivityDataAudit ActDestDataAudit = new ActivityDataAudit();
                        // Convert.ToInt32 on the text form throws FormatException if the column is
                        // DBNull, because that becomes an empty string.
                        ActDestDataAudit.ActDestID = Convert.ToInt32(row["ActDestID"].ToString());
                        ActDestDataAudit.ActInstID = Convert.ToInt32(row["ActInstID"].ToString());
                        ActDestDataAudit.ProcInstID = Convert.ToInt32(row["ProcInstID"].ToString());
                        ActDestDataAudit.DataName = row["DataName"].ToString();
                        ActDestDataAudit.Destination = row["Destination"].ToString();
                        ActDestDataAudit.CurrentValue = row["CurrentValue"].ToString();
                        // DateChanged must be a non-null DateTime for the cast to succeed.
                        ActDestDataAudit.DateChanged = HelperFunctions.CorrectMilliseconds((DateTime)row["DateChanged"]);

                        actDestDataAuditList.Add(ActDestDataAudit);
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
        /// Runs nothing: it adds parameters to se and returns the formatted query text, and
        /// se.SqlQuery is not set here.
        /// </summary>
        public string GetActivityDestinationDataAuditSQL(string user, Dictionary<string, string> filter, string filterString, SourceCode.SmartObjects.Services.ServiceSDK.Objects.SqlExecute se, string containers)
        {
            ActivityDataAuditList actDestDataAuditList = new ActivityDataAuditList(_workflowLogDacSettings);
            try
            {
                // Retrieves the XML query invoked.
                XmlDocument document = GetType().Assembly.GetManifestResourceStream(@"SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ActivityDataAudit.xml").CreateXmlDocument();

                string queryString = string.Empty;
                // A null or empty filterString falls back to the overload that uses only the
                // filter dictionary.
                if (!string.IsNullOrEmpty(filterString))
                    queryString = HelperFunctions.GetReportQuery(document, null, filter, filterString);
                else
                    queryString = HelperFunctions.GetReportQuery(document, null, filter);

                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@User", (object)user ?? DBNull.Value));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Proc", "None"));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Containers", containers));

                string serverSchema = string.Empty;
                // With ServerName S and InitialCatalog K this gives [S].[K].[dbo]. for a different
                // server, and otherwise [K].[dbo].
                if (se.DifferentSQLServer)
                    serverSchema = string.Format("[{0}].[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                else
                    serverSchema = string.Format("[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                queryString = string.Format(queryString, serverSchema);
                HelperFunctions.AddSqlQueryParameters(ref se, document, filter);

                // The template is cleared once the query string and parameters have been built
                // from it.
                document.RemoveAll();
                document = null;

                return queryString;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Adds an element to the ActivityDataAuditList.
        /// </summary>
        /// <param name="item"></param>
        public void Add(ActivityDataAudit item)
        {
            _list.Add(item);
        }

        /// <summary>
        /// Removes an element from the ActivityDataAuditList.
        /// </summary>
        /// <param name="item"></param>
        public void Remove(ActivityDataAudit item)
        {
            _list.Remove(item);
        }

        /// <summary>
        /// Read-only index access; an index outside 0 to Count-1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public ActivityDataAudit this[int index]
        {
            get
            {
                return _list[index];
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }
        #endregion
    }
}
