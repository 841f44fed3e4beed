/*
 * Copies the installer's variables into the host server database and then deletes the temporary
 * ones there. Execute walks Store.Variables, skips entries whose names are not bracketed and those
 * typed Both or Temporary, and writes each remaining value through VariableHelper. It then deletes
 * every name in TemporaryVariableConstants.TemporaryVariables. GetAction builds a ready-made
 * instance wired to a single target.
 */
namespace SourceCode.Install.Package.Actions.Database
{
    using System;
    using System.Collections.Generic;
    using SourceCode.Install.Logging;
    using SourceCode.Install.VariableStore;

    public class UpdateDatabaseWithInstallVariables : SimpleAction
    {
        private string _connectionString;

        public override bool Execute()
        {
            Log.WriteIndent("Start");
            // The cast requires Store.Variables to be a List<Variable>; any other collection type
            // throws here.
            foreach (Variable variable in (List<Variable>)Store.Variables)
            {
                Log.Write($"Updating variable: {variable.Name}");

                // Only names starting with a bracket are written, for example
                // [HOSTSERVERCONNECTIONSTRING].
                if (string.IsNullOrEmpty(variable.Name) || !variable.Name.StartsWith("["))
                {
                    Log.Write("Skipping non-standard variable.");
                    continue;
                }
                // Variables typed Both or Temporary are kept out of the database.
                if (VariableType.Both == variable.Type || VariableType.Temporary == variable.Type)
                {
                    Log.Write("Variable is environment specific or temporary, skip update.");
                    continue;
                }
                Package.VariableHelper.UpdateVariableInHostServerDb(variable.Name, variable.Value, _connectionString);
            }

            Log.Write("Cleanup all temporary variables in the Database");
            // The deletion runs whatever was written above, and Execute returns true either way.
            foreach (var temporaryVariable in TemporaryVariableConstants.TemporaryVariables)
            {
                Package.VariableHelper.DeleteVariableFromDb(temporaryVariable, _connectionString);
            }

            Log.WriteUnindent("Done");

            return true;
        }

        public override bool Populate(Targets.Target target)
        {
            // There is no catch here, so a failing GetValue propagates to the caller.
            _connectionString = target.GetValue(TargetParameters["ConnectionString"]);
            return true;
        }

        /// <summary>
        /// Gets the action.
        /// </summary>
        /// <returns></returns>
        public static UpdateDatabaseWithInstallVariables GetAction()
        {
            var updateDatabaseValueAction = new UpdateDatabaseWithInstallVariables
            {
                Targets = new List<Targets.Target>
                {
                    new Targets.Target("Update HostServer DB")
                }
            };
            // The target's Action points back to this instance, so the target and the action
            // reference each other.
            updateDatabaseValueAction.Targets[0].Action = updateDatabaseValueAction;

            return updateDatabaseValueAction;
        }

        public override TargetParameterCollection TargetParameters { get; set; } =
            new TargetParameterCollection
            {
                new TargetParameter("ConnectionString", true)
                {
                    // Unlike the same parameter in the other database actions, this one is not
                    // marked Required.
                    DefaultValue = "[HOSTSERVERCONNECTIONSTRING]",
                    DesiredvalueType = DesiredValueType.SqlConnectionString
                }
            };
    }
}
