using System.Management.Automation;
using SourceCode.Install.Package;
using SourceCode.Install.Package.Factories;

namespace SourceCode.Install.Powershell
{
    /// <summary>
    /// A cmdlet to return the install package.
    /// </summary>
	[Cmdlet(VerbsCommon.Get, "InstallPackage")]
    [OutputType(typeof(InstallPackage))]
    public class GetInstallPackage : Cmdlet
    {
        /// <summary>
        /// The path of the package to create.
        /// </summary>
        /// <value>The path.</value>
        [Parameter(ValueFromPipeline = true, Position = 0)]
        [Alias("p")]
        public string PackagePath { get; set; }

        /// <summary>
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            // Logging and install checking are set up before the factory runs.
            Init.All();
            // PackagePath is optional, so a null or empty value goes to PackageFactory.Load
            // unchanged.
            var p = PackageFactory.Load(PackagePath);
            WriteObject(p);
        }
    }
}
