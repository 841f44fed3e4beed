using System;
using SourceCode.Install.Logging;
using SourceCode.Install.Package;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.VariableStore;
using SourceCode.Install.SQL;
using System.Data.SqlClient;

namespace SourceCode.Install.Package.Actions.Database
{
    /// <summary>
    /// Base for actions that talk to SQL. It resolves variables in the connection string, runs
    /// ExecuteSql, and turns any exception into a false result.
    /// </summary>
    public abstract class SqlActionBase : ActionBase
    {
        [ActionProperty(true, DesiredValueType = DesiredValueType.SqlConnectionString)]
        public string ConnectionString { get; set; }

        /// <summary>
        /// Executes the SQL action on the target
        /// </summary>
        /// <param name="target">Target system</param>
        /// <returns>True if the execution succeeded</returns>
        public override bool Execute(Target target)
        {
            Log.WriteIndent($"Start {this.Name} '{target?.ID}'");

            // The resolved value replaces the property, so later reads on this instance see the
            // substituted string.
            this.ConnectionString = Store.Variables.ReplaceVariables(this.ConnectionString);

            var success = true;
            try
            {
                ExecuteSql(target);
            }
            catch (System.Exception exp)
            {
                Log.WriteError($"Failed: {exp}");
                success = false;
            }

            Log.WriteUnindent($"Finish {this.Name} '{target?.ID}'. Successful: {success}");
            return success;
        }

        /// <summary>
        /// Enable inheriting classes to implement the sql interaction
        /// </summary>
        /// <param name="target">Target to execute as</param>
        public abstract void ExecuteSql(Target target);

        /// <summary>
        /// Run a query and throw an exception if it did not complete successfully.
        /// </summary>
        /// <param name="query">Sql query to execute</param>
        /// <param name="connectionString">Connection string to use</param>
        /// <returns>True</returns>
        public static bool ExecuteQueryAndFailOnException(string query, string connectionString)
        {
            DBQuery.RunQuery(query, connectionString);
            // DBQuery reports failure through LastException, not by throwing. This turns a
            // non-empty value into an exception so the caller can stop.
            if (!string.IsNullOrEmpty(DBQuery.LastException))
            {
                Log.Write("Query did not complete successfully. Throw exception.");
                throw new System.Exception(DBQuery.LastException);
            }

            return true;
        }
    }
}
