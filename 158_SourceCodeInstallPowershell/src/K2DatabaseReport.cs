using System;
using System.Management.Automation;
using System.IO;
using SourceCode.Install.System.Database;
using SourceCode.Install.System;
using System.Linq;
using SourceCode.Install.Windows;
using SourceCode.Install.Logging;

namespace SourceCode.Install.Powershell
{
    /// <summary>
    /// Gets the Database report of the CALRELIO server.
    /// </summary>
	[Cmdlet(VerbsCommon.Get, "K2DatabaseReport")]
    [OutputType(typeof(Database))]
    public class K2DatabaseReport : Cmdlet
    {
        /// <summary>
        /// Should the report be saved.
        /// </summary>
        /// <value><c>true</c> if save; otherwise, <c>false</c>.</value>
        [Alias("s")]
        [Parameter]
        public SwitchParameter Save { get; set; }

        /// <summary>
        /// Ignore the Data Sections
        /// </summary>
        /// <value><c>true</c> if ignore; otherwise, <c>false</c>.</value>
        [Alias("f")]
        [Parameter]
        public SwitchParameter Full { get; set; }

        /// <summary>
        /// THe connection String for the host server.
        /// </summary>
        /// <value>The connection string.</value>
        [Alias("c")]
        [Parameter]
        public string ConnectionString { get; set; }

        /// <summary>
        /// Where to save the report
        /// </summary>
        /// <value>The location.</value>
        [Alias("l")]
        [Parameter]
        public string Location { get; set; }

        /// <summary>
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            Init.All();
            // A missing connection falls back to the one found on this machine. The warning shows
            // which one was used.
            if (string.IsNullOrEmpty(ConnectionString))
            {
                ConnectionString = DefaultFolderPaths.GetHostServerConnectionString();
                WriteWarning($"No connection given, using default: {ConnectionString}");
            }

            // Full goes straight to Database. The report is built here whether or not it is saved.
            var b = new Database(ConnectionString, Full);
            if (Save)
            {
                // Without a Location the file gets a new GUID name in the current folder, so
                // repeated saves never overwrite each other.
                if (string.IsNullOrEmpty(Location)) Location = Path.Combine(DefaultFolderPaths.CurrentFolder, Guid.NewGuid() + ".xml");
                b.Save(Location);
                WriteVerbose($"Saved to: {Location}");
            }

            // The report is still written to the pipeline when it has also been saved.
            WriteObject(b);
        }
    }
}
