using System.Management.Automation;
using SourceCode.Install.System.Database;
using SourceCode.Install.System;
using System.Linq;
using SourceCode.Install.Windows;
using SourceCode.Install.Logging;

namespace SourceCode.Install.Powershell
{
    /// <summary>
    /// Gets the k2 host server connection string
    /// </summary>
	[Cmdlet(VerbsCommon.Get, "K2ConnectionString")]
    [OutputType(typeof(string))]
    public class K2ConnectionString : Cmdlet
    {
        /// <summary>
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            Init.All();  
            // This returns the connection string found on this machine. No parameter can override
            // it.
            WriteObject(DefaultFolderPaths.GetHostServerConnectionString());
        }
    }
}
