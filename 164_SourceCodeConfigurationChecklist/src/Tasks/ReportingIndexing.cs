/*
 * Reports the log database's index status as a checklist item that can warn but never fail.
 * OnValidate opens a connection from the [K2LOGCONNECTIONSTRING] config variable, runs the
 * ServerLog.iIndexStatus stored procedure and compares its scalar result with "Passed". MyResult
 * always counts as success and turns a non-passing status into a warning. No repair is offered,
 * and OnRepair just re-runs the check.
 */
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Properties;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Configuration.Checklist.View;
using System.Drawing;
using SourceCode.Install.Common.Classes;

namespace SourceCode.Configuration.Checklist.Tasks
{
    /// <summary>
    /// Checks the index status reported by the log database.
    /// </summary>
    class ReportingIndexing : Task
    {
        
        /// <summary>
        /// Runs the actual check for validation and generates the checklist result.
        /// </summary>
        protected override void OnValidate()
        {
            SC_Trace.WriteIndent("Start ReportingIndexing Validate.");

            bool done = false; 

            // The connection string comes from the shared config variables, looked up by its
            // bracketed key.
            string connectionString = Instances.ConfigVariables["[K2LOGCONNECTIONSTRING]"];


            SqlConnection connection = new SqlConnection(connectionString);

            SqlCommand command = new System.Data.SqlClient.SqlCommand("ServerLog.iIndexStatus", connection);
            command.CommandType = CommandType.StoredProcedure;
            // There is no try/catch here, so a failure to open the connection or run the procedure
            // propagates out of OnValidate and no result is created.
            connection.Open();

            SC_Trace.Write("K2LogConnectionString: data source '{0}', database '{1}'.", connection.DataSource, connection.Database);

            SC_Trace.Write("Execute 'ServerLog.iIndexStatus' stored procedure.");
            
            // ExecuteScalar returns the first column of the first row. The comparison is exact and
            // case-sensitive, so "passed" counts as not done. A DBNull value becomes an empty
            // string and also counts as not done.
            if (command.ExecuteScalar().ToString() == "Passed")
            {
                done = true;
            }
            else
            {
                done = false;
            }

            connection.Close();

            SC_Trace.Write("'iIndexStatus' stored procedure passed: '{0}'.", done);
            
            new MyResult(this, done);

            SC_Trace.WriteUnindent("End ReportingIndexing Validate");

        }

        class MyResult : Result
        {
            /// <summary>
            /// The base always receives true; the actual outcome is carried only through IsWarning.
            /// </summary>
            public MyResult(Task parent, bool success)
                : base(parent, true)
            {

                // Example: success false gives IsWarning true while IsSuccess stays true, so the
                // item shows a warning rather than a failure.
                IsWarning = !success;

                IsSuccess = true;


                CanRepairAll = false;

                CanRepair = false;

                Initialize();
            }

            /// <summary>
            /// Generates the report item for this result.
            /// </summary>
            /// <param name="view">The view to write the result to.</param>
            public override void GenerateView(IDataView view)
            {
                base.GenerateView(view);

                // The view branches on IsWarning because IsSuccess is always true for this result.
                if (IsWarning)
                {
                    view.CreateText(Properties.Resources.Line1Warning).ForeColor = Color.OrangeRed;

                    view.CreateText(TaskResources.ReportingIndexing_Failure);

                    view.CreateText(TaskResources.ReportingIndexing_Failure_Fix);

                    view.CreateText(TaskResources.ReportingIndexing_Failure_Note).ForeColor = Color.Blue;

                    CanRepair = false;
                }
                else
                {
                    view.CreateText(Properties.Resources.Line1Pass).ForeColor = Color.Green;

                    view.CreateText(TaskResources.ReportingIndexing_Success);

                    CanRepair = false;
                }

            }

        }

        /// <summary>
        /// Repair is basically re-validating.
        /// </summary>
        protected override void OnRepair()
        {
            Validate();
        }

        /// <summary>
        /// Loads our config.
        /// </summary>
        /// <param name="element">_config element.</param>
        /// <param name="mgr">XmlNamespaceManager.</param>
        protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
        {
            // The base handles this task's config; no attributes of its own are read.
            base.OnLoad(element, mgr);
        }
    }
}
