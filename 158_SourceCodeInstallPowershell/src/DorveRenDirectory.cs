using System.Management.Automation;
using SourceCode.Install.System.Database;
using SourceCode.Install.System;
using System.Linq;
using SourceCode.Install.Windows;
using SourceCode.Install.Logging;

namespace SourceCode.Install.Powershell
{
    /// <summary>
    /// Gets the install directory of CALRELIO installer.
    /// </summary>
	[Cmdlet(VerbsCommon.Get, "DorveRenDirectory")]
    [OutputType(typeof(string))]
    public class DorveRenDirectory : Cmdlet
    {
        /// <summary>
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            Init.All();  
            // This returns the install folder as DefaultFolderPaths resolves it. Nothing is
            // checked on disk here.
            WriteObject(DefaultFolderPaths.InstallDir);
        }
    }
}
