/*
 * Runs the Smartbox registration stored procedure against a SQL connection when the target's ID is
 * "RegisterExisting"; any other target does nothing. Execute catches and logs any exception from
 * the query, then returns true in every case.
 */
using System;
using System.Data;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SQL;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Package.Actions.DataAcesss
{
    public class RegisterSmartboxObjects : ActionBase
    {
        public override bool Execute(Target target)
        {
            try
            {
                if(target.ID == "RegisterExisting")
                    RegisterExistingSmartObjects();
            }
            catch (Exception ex)
            {
                Log.WriteError("Could not register existing SmartBox SmartObjects : {0}",ex);
            }

            Log.WriteUnindent("Registering existing SmartBox SmartObjects successful.");
            return true;
        }

        public void RegisterExistingSmartObjects()
        {
            // Passes 5 and true straight to DBQuery.RunQuery, using the connection that the
            // SqlConnectionString getter resolves.
            DBQuery.RunQuery("EXEC [Smartbox].[RegisterSmartObjects]", SqlConnectionString, 5, true, CommandType.Text);
        }

        #region Properties

        private string _sqlConnectionString;

        [ActionProperty(true, DesiredValueType = DesiredValueType.SqlConnectionString)]
        public string SqlConnectionString
        {
            get
            {
                // The stored text is first looked up as a variable name. When the store returns
                // null or empty, the raw text itself is used as the connection string.
                var result = Store.GetVariable(_sqlConnectionString);
                if (result == null || result == String.Empty)
                    result = _sqlConnectionString;

                return result;
            }
            set { _sqlConnectionString = value; }
        }
        #endregion
    }
}
