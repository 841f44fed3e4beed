/*
 * Sets an install variable in the installer's variable store and, unless it is flagged temporary,
 * also writes it to the host server database. Populate loads the name, value, temp flag and
 * connection string into InputTokens, which Execute reads. Uninstall populates and, for temporary
 * variables, calls Execute again. Failures are logged and reported through the return value rather
 * than thrown.
 */
using System;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.VariableStore;
using SourceCode.Install.SQL;

namespace SourceCode.Install.Package.Actions.Database
{
    public class SetInstallVariable : SimpleAction, IUninstallAble
    {
        public readonly Tokens InputTokens = new Tokens();

        public class Tokens : SqlTokenPayload
        {
            [InputParameter("Temp"), Default(false)]
            public bool Temp { get; set; }

            [InputParameter("VariableName"), Required]
            public string VariableName { get; set; }

            [InputParameter("VariableValue"), Required]
            public string VariableValue { get; set; }
        }

        public override TargetParameterCollection TargetParameters
        {
            get
            {
                return InputTokens.TargetParameters;
            }
        }

        public override bool Execute()
        {
            var success = true;
            Log.WriteIndent("Start");

            var connectionString = InputTokens.ConnectionString;
            // The name is wrapped in brackets, so a VariableName of Foo is stored and committed as
            // [Foo].
            var variableName = String.Format("[{0}]", InputTokens.VariableName);
            var variableValue = InputTokens.VariableValue;
            var temporary = InputTokens.Temp;

            try
            {
                if (string.IsNullOrEmpty(InputTokens.VariableName))
                {
                    Log.Write("Skipping non-standard variable.");
                }
                else
                {
                    // always set to install variables store
                    Store.Variables.Update(new Variable(variableName, variableValue, temporary ? VariableType.Temp : VariableType.Standard));

                    // for now: don't store temps in store
                    if (!temporary)
                    {
                        // A missing or invalid connection string only raises a warning. The
                        // variable stays in the local store, and Execute returns true without
                        // writing to the database.
                        if (!DBQuery.IsValidConnectionString(connectionString))
                        {
                            Log.WriteWarning("Unable to commit install variable to DB, no valid connection string given.");
                            return true;
                        }

                        // A failed database write marks the run as unsuccessful, but the store
                        // update made above is kept.
                        if (!VariableHelper.UpdateVariableInHostServerDb(variableName, variableValue, connectionString))
                        {
                            Log.WriteWarning(String.Format("Could not commit install variable to DB: {0}", DBQuery.LastException));
                            success = false;
                        }
                    }
                    else
                    {
                        Log.Write(String.Format("Variable {0} flagged as Temporary. Not committing to DB.", variableName));
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the store or the database helpers end with success set to false
                // instead of propagating.
                success = false;
                Log.WriteError(String.Format("Could not set install variable: {0}", ex));
            }

            Log.WriteUnindent(String.Format("End: Successful: {0}", success));
            return success;
        }

        public override bool Populate(Target target)
        {
            return InputTokens.Load(target);
        }

        #region Implementation of IUninstallAble

        public bool Uninstall(Target target)
        {
            Populate(target);

            // Uninstall acts only on temporary variables that pass Check. It re-runs Execute with
            // the same loaded values and returns that result, while every other case returns true.
            if (Check() && InputTokens.Temp)
            {
                if (InputTokens.Temp)
                {
                    return Execute();
                }
            }
            else
            {
                Log.Write("Check returned false or variable is not temporary");

            }
            return true;
        }

        #endregion
    }
}
