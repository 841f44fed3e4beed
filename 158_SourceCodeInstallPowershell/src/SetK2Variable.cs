using System.Linq;
using System.Management.Automation;
using SourceCode.Install.Package;
using SourceCode.Install.System;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Windows;
using SourceCode.Install.Windows.InstallChecking;

namespace SourceCode.Install.Powershell
{
    /// <summary>
    /// A cmdlet to set the value of a CALRELIO variable.
    /// </summary>
	[Cmdlet(VerbsCommon.Set, "K2Variable")]
    [OutputType(typeof(string))]
    public class SetK2Variable : Cmdlet
    {
        /// <summary>
        /// The CALRELIO host server connection string.
        /// </summary>
        /// <value>The connection string.</value>
        [Alias("c", "Conn")]
        [Parameter]
        public string ConnectionString { get; set; }

        /// <summary>
        /// The name of the variable to set.
        /// </summary>
        /// <value>The name.</value>
        [Parameter(Mandatory = true, Position = 0)]
        public string Name { get; set; }

        /// <summary>
        /// The value in the variable store / CALRELIO host server database.
        /// </summary>
        /// <value>The value.</value>
        [Parameter(Mandatory = true, Position = 1)]
        public string Value { get; set; }

        /// <summary>
        /// Should the variable be encrypted on the host server?
        /// </summary>
        /// <value><c>true</c> if encrypted; otherwise, <c>false</c>.</value>
        [Parameter]
        public SwitchParameter Encrypted { get; set; }

        /// <summary>
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            Init.All();
            // An empty connection string falls back to the one found on this machine.
            if(string.IsNullOrEmpty(ConnectionString)) ConnectionString = DefaultFolderPaths.GetHostServerConnectionString();
            // The host server database is written first, then the local variable store. If this
            // call throws, the store is not changed.
            Package.VariableHelper.UpdateVariableInHostServerDb(Name, Value, ConnectionString);
            // The store entry is always written as Generic, whatever the variable's type
            // elsewhere.
            Store.SetVariable(Name, Value, VariableType.Generic);
            // Only the variable name is written to the pipeline, never the value.
            WriteObject(Name);
        }
    }
}
