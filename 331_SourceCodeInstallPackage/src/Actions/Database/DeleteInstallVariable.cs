/*
 * Removes an install variable from every place it is kept: the in-memory Store, its own database
 * row, and the machine variable collection that also lists it. Populate must run first, because it
 * sets the connection string field and the machine variable name that Execute looks up. Execute
 * then works only on bracketed names, so a VariableName of Foo is handled as [Foo].
 */
using System;
using System.Linq;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Package.Actions.Database
{

    public class DeleteInstallVariable : SimpleAction
    {
        internal class Tokens : TokenPayload
        {
            [InputParameter("VariableName")]
            [Required]
            public string VariableName { get; set; }

            [InputParameter(nameof(MachineVariableName))]
            public string MachineVariableName { get; set; }
        }

        internal readonly Tokens InputTokens = new Tokens();

        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection()
        {
            new TargetParameter("ConnectionString") { DefaultValue = "[HOSTSERVERCONNECTIONSTRING]", DesiredvalueType = DesiredValueType.SqlConnectionString }
        };

        /// <summary>
        /// Set only by Populate; Execute uses it for every database call.
        /// </summary>
        private string _connectionString;

        public override bool Execute()
        {
            Log.Write("Start.");
            try
            {
                // Names are stored bracketed, so the plain token is wrapped before every lookup
                // and removal.
                var variableName = $"[{InputTokens.VariableName}]";

                Store.RemoveVariable(variableName);

                VariableHelper.DeleteVariableFromDb(variableName, _connectionString);

                // The machine collection is read after the variable's own row is gone; only the
                // entry whose name equals the bracketed name is removed from it.
                var machineCollection = VariableHelper.GetMachineVariableCollection(InputTokens.MachineVariableName, _connectionString);

                var variable = machineCollection.FirstOrDefault(var => var.Name == variableName);

                if (variable != null)
                {
                    Log.Write($"Deleting '{variable.Name}' from machine variable '{InputTokens.MachineVariableName}'");
                    machineCollection.Remove(variable);
                    
                    // The stored machine variable is deleted and then written back from the edited
                    // collection, so its row ends up holding only the remaining entries.
                    VariableHelper.DeleteVariableFromDb(InputTokens.MachineVariableName, _connectionString);

                    VariableHelper.UpdateMachineVariableInHostServerDb(InputTokens.MachineVariableName, machineCollection,
                        _connectionString);
                }
            }
            catch (Exception e)
            {
                // Failures are only logged. Execute returns true in every case, and any steps done
                // before the failing one stay done.
                Log.Write($"Could not delete the variable. Exception: {e.Message}");
            }

            Log.Write("Done.");
            return true;
        }

        public override bool Populate(Targets.Target target)
        {
            _connectionString = target.GetValue(TargetParameters["ConnectionString"], true);
            // Must run before Execute. An empty machine variable name falls back to
            // VariableStore.VariableHelper.MachineVariable, and any other name is put in brackets to match how
            // Execute stores names.
            if (InputTokens.Load(target))
            {
                if (string.IsNullOrEmpty(InputTokens.MachineVariableName))
                {
                    InputTokens.MachineVariableName = VariableStore.VariableHelper.MachineVariable;
                }
                else
                {
                    InputTokens.MachineVariableName = $"[{InputTokens.MachineVariableName}]";
                }

                return true;
            }
            // When the tokens do not load, Populate returns false without touching the machine
            // variable name.
            return false;
            
        }
    }
}
