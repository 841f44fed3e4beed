using System;
using System.Management.Automation;
using System.IO;
using SourceCode.Install.Licensing;
using SourceCode.Install.Logging;
using System.Linq;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Powershell
{
    /// <summary>
    /// Creates the old style machine key used for licensing.
    /// </summary>
	[Cmdlet(VerbsCommon.Get, "MachineKey")]
    [OutputType(typeof(string))]
    public class GetMachineKey : Cmdlet
    {
        /// <summary>
        /// The installation path for CALRELIO.
        /// </summary>
        /// <value>The CALRELIO install path.</value>
        [Parameter(ValueFromPipeline = true, Position = 0)]
        [Alias("p")]
        public string InstallPath { get; set; }

        /// <summary>
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            // Init.All runs its setup only once per process, so later cmdlets in the same session
            // reuse the checker and logger set up here.
            Init.All();
            if (string.IsNullOrEmpty(InstallPath))
            {
                // The default folder sits under the 32-bit Program Files. Quotes are trimmed in
                // case the expanded variable carries them.
                InstallPath = Path.Combine(Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%"), "CALRELIO belbera").Trim('"');
                WriteWarning($"No path given, using default: {InstallPath}");
            }

            // A trailing backslash is stripped before the path reaches Licensing, so "C:\X\" and
            // "C:\X" give the same key.
            Licensing.Licensing lic = new Licensing.Licensing(InstallPath.TrimEnd('\\'));
            WriteObject(lic.MachineKey);
        }
    }
}
