using System;
using System.Data;
using System.Collections.Generic;

using SourceCode.Data;
using SourceCode.Data.DacClient;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System.Linq;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    #region ItemReferenceList

    /// <summary>
    /// Looks up process instance ids from logged SmartObject method calls by calling the
    /// [ServerLog].[lrProcInstIDQuery] stored procedure.
    /// </summary>
    public class ItemReferenceList : IItemReferenceList
    {
        #region Properties

        private DacSettings _workflowLogDacSettings;
        private DacSettings _workflowDacSettings;

        #endregion


        #region Constructors

        /// <summary>
        /// Create an instance of this class.
        /// </summary>
        /// <param name="workflowLogConnectionString">The connection string for the WorkflowLog database.</param>
        /// <param name="workflowConnectionString">The connection string for the Workflow database.</param>
        public ItemReferenceList(string workflowLogConnectionString, string workflowConnectionString) : this(
            HelperFunctions.CreateDacSettings(workflowLogConnectionString), HelperFunctions.CreateDacSettings(workflowConnectionString))
        { }

        public ItemReferenceList(DacSettings workflowLogDacSettings, DacSettings workflowDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
            _workflowDacSettings = workflowDacSettings;
        }

        #endregion

        #region Methods


        /// <summary>
        /// Get the process instance IDs for SmartObject runs with specified service settings when the SmartObject execution happened outside the workflow environment.
        /// </summary>
        /// <param name="systemName">The name of the system.</param>
        /// <param name="methodName">The name of the method.</param>
        /// <param name="smONameAndValues">List of key-value parameter.</param>
        /// <param name="primary">Used to tell if server log message is logged from a primary (<c>true</c>) or secondary (<c>false</c>) process; else don't care (<c>NULL</c>).</param>
        /// <returns>Return the distinct process instance IDs</returns>
        public IEnumerable<int> GetProcInstIDs(string systemName, string methodName, List<KeyValuePair<string, string>> smONameAndValues, bool? primary)
        {
            List<int> procInstances = null;

            try
            {
                using (var cmdToExecute = _workflowLogDacSettings.CreateCommand(query: "[ServerLog].[lrProcInstIDQuery]", commandType: CommandType.StoredProcedure))
                {
                    //Create DataTable object for the reference type
                    DataTable dtRefType = new DataTable("ServerLog_NameValue");
                    dtRefType.Columns.Add(columnName: "Name", type: typeof(string));
                    dtRefType.Columns.Add(columnName: "Value", type: typeof(string));

                    foreach (KeyValuePair<string, string> dataRow in smONameAndValues)
                    {
                        DataRow dr = dtRefType.NewRow();
                        dr["Name"] = dataRow.Key;
                        dr["Value"] = dataRow.Value;
                        dtRefType.Rows.Add(dr);
                    }

                    // A null primary is sent as DBNull so that the procedure does not filter on
                    // it, as the documentation above describes.
                    if (primary != null)
                    {
                        cmdToExecute.Parameters.AddWithValue(parameterName: "@Primary", value: primary);
                    }
                    else
                    {
                        cmdToExecute.Parameters.AddWithValue(parameterName: "@Primary", value: DBNull.Value);
                    }
                    cmdToExecute.Parameters.AddWithValue(parameterName: "@SystemName", value: systemName);
                    cmdToExecute.Parameters.AddWithValue(parameterName: "@MethodName", value: methodName);

                    //Create parameter and assign type structure to it.
                    cmdToExecute.Parameters.AddWithValue(parameterName: "@NameValues", value: DbArrayValue.FromTable(tableTypeName: "[ServerLog].[NameValue]", table: dtRefType));

                    IDataReader reader = cmdToExecute.ExecuteReader();
                    procInstances = new List<int>();
                    while (reader.Read())
                    {
                        // Only the first column is read. A DBNull value there makes
                        // Convert.ToInt32 throw.
                        procInstances.Add(Convert.ToInt32(reader[0]));
                    }                    
                }
            }
            catch(Exception ex)
            {
                // Only the message is kept here; the original exception type and stack trace are
                // lost.
                throw new Exception(ex.Message);
            }

            // Duplicate ids are removed lazily when the caller enumerates the result.
            if (procInstances != null)
                return procInstances.Distinct();
            return procInstances;
        }

        #endregion
    }
    #endregion
}
