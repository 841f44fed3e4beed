using System.Management.Automation;
using System.IO;
using SourceCode.Install.System;
using System.Linq;
using SourceCode.Install.Windows;
using SourceCode.Install.Logging;

namespace SourceCode.Install.Powershell
{
    /// <summary>
    /// Builds a full system report
    /// </summary>
	[Cmdlet(VerbsCommon.Get, "K2SystemReport")]
    [OutputType(typeof(Build))]
    public class K2SystemReport : Cmdlet
    {
        /// <summary>
        /// Gets or sets the file.
        /// </summary>
        /// <value>The file.</value>
        [Alias("f")]
        [ParameterAttribute]
        public string File { get; set; }

        /// <summary>
        /// Ignore the Database Collection (faster)
        /// </summary>
        /// <value><c>true</c> if ignore; otherwise, <c>false</c>.</value>
        [Alias("nodb")]
        [ParameterAttribute]
        public SwitchParameter NoDatabase { get; set; }

        /// <summary>
        /// Ignore the File Info Collection
        /// </summary>
        /// <value><c>true</c> if ignore file data; otherwise, <c>false</c>.</value>
        [Alias("nofd")]
        [ParameterAttribute]
        public SwitchParameter NoFileData { get; set; }

        /// <summary>
        /// Ignore the System Registry Collection
        /// </summary>
        /// <value><c>true</c> if ignore system data; otherwise, <c>false</c>.</value>
        [Alias("nosd")]
        [ParameterAttribute]
        public SwitchParameter NoSystemData { get; set; }

        /// <summary>
        /// Gets or sets the save.
        /// </summary>
        /// <value>The save.</value>
        [Alias("s")]
        [ParameterAttribute]
        public SwitchParameter Save { get; set; }

        /// <summary>
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            Init.All();

            Build result;
            // With no File a new report is generated. With a File an existing report is loaded,
            // and the No* switches and Save have no effect.
            if(string.IsNullOrEmpty(File)){
                result = Build.Generate(NoDatabase, NoFileData, NoSystemData);
                if (Save)
                {
                    // The file is named after the build number, for example 12345.xml. A second
                    // save of the same build goes to the same path.
                    var loc = Path.Combine(DefaultFolderPaths.CurrentFolder, result.BuildNumber + ".xml");
                    result.Save(loc, true);
                    // This goes through Log.Write rather than WriteVerbose, unlike the database
                    // report.
                    Log.Write($"Report saved to: {loc}");
                }
            } else
            {
                result = Build.Load(File);
            }
            WriteObject(result);
        }
    }
}
