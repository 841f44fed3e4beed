using System.Management.Automation;
using SourceCode.Install.System.Database;
using SourceCode.Install.System;
using System.Linq;
using SourceCode.Install.Windows;
using SourceCode.Install.Logging;

namespace SourceCode.Install.Powershell
{
    /// <summary>
    /// Gets the version of the installed CALRELIO instance.
    /// </summary>
	[Cmdlet(VerbsCommon.Get, "K2Version")]
    [OutputType(typeof(VersionData))]
    public class K2Version : Cmdlet
    {
        /// <summary>
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            Init.All();  
            WriteObject(VersionData.InstalledRelease);
        }
    }
}
