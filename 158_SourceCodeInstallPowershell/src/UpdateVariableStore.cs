using System.Management.Automation;
using SourceCode.Install.VariableStore;


namespace SourceCode.Install.Powershell
{
    /// <summary>
    /// Updates the variable store with variables passed to the process.
    /// </summary>
    [Cmdlet(VerbsData.Update, "VariableStore")]
    [OutputType(typeof(string))]
    public class UpdateVariableStore : Cmdlet
    {
        /// <summary>
        /// Gets or sets the variables.
        /// </summary>
        /// <value>The variables.</value>
        [Alias("v", "vars")]
        [Parameter(Mandatory = true, ValueFromPipeline = true, Position = 0)]
        public VariableCollection Variables { get; set; }

        /// <summary>
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            // Unlike the other cmdlets, this one does not call Init.All.
            Store.Update(Variables);
            // The count is taken from the collection passed in.
            WriteObject($"Added {Variables.Count} variables to store.");
        }
    }
}
