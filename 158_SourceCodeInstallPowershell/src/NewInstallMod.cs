/*
 * Builds an install mod from filter strings and writes it to the pipeline, saving it to a file
 * first when OutputFile is set. Each black or white list that is given replaces the matching list
 * on the new mod. Lists that are not given keep whatever the InstallMod constructor set. The mod
 * is named Mod when no name is passed.
 */
using System;
using System.IO;
using System.Linq;
using System.Management.Automation;
using SourceCode.Install.Package;

namespace SourceCode.Install.Powershell
{
    [Cmdlet(VerbsCommon.New, "InstallMod")]
    [OutputType(typeof(Package.InstallMod))]
    public class NewInstallMod : Cmdlet
    {
        [Parameter, Alias("o")]
        public string OutputFile { get; set; }

        /// <summary>
        /// Every list parameter takes values separated by '|', split as shown below.
        /// </summary>
        [Parameter, Alias("tdb")]
        public string TargetDestinationBlackList { get; set; }

        [Parameter, Alias("tdw")]
        public string TargetDestinationWhiteList { get; set; }

        [Parameter, Alias("tib")]
        public string TargetIdBlackList { get; set; }

        [Parameter, Alias("tiw")]
        public string TargetIdWhiteList { get; set; }

        [Parameter, Alias("aib")]
        public string ActionIdBlackList { get; set; }

        [Parameter, Alias("aiw")]
        public string ActionIdWhiteList { get; set; }

        [Parameter, Alias("asn")]
        public string ActionSourceBlackList { get; set; }

        [Parameter, Alias("asw")]
        public string ActionSourceWhiteList { get; set; }

        [Parameter, Alias("atb")]
        public string ActionTypeBlackList { get; set; }

        [Parameter, Alias("atw")]
        public string ActionTypeWhiteList { get; set; }

        [Parameter, Alias("n")]
        public string Name { get; set; }

        protected override void ProcessRecord()
        {
            // Init.All runs before the mod is created.
            Init.All();
            if (string.IsNullOrEmpty(Name))
            {
                // A null or empty name falls back to "Mod".
                Name = "Mod";
            }
            var mod = new Package.InstallMod(Name);

            if (!String.IsNullOrEmpty(TargetDestinationBlackList))
            {
                // Values are split on '|' with no trimming, so "a|b" gives [a, b], "a| b" gives
                // [a, " b"], and "a||b" includes an empty entry.
                mod.TargetDestinationBlackList = TargetDestinationBlackList.Split('|').ToList<string>();
            }
            if (!String.IsNullOrEmpty(TargetDestinationWhiteList))
            {
                mod.TargetDestinationWhiteList = TargetDestinationWhiteList.Split('|').ToList<string>();
            }
            if (!String.IsNullOrEmpty(TargetIdBlackList))
            {
                mod.TargetIdBlackList = TargetIdBlackList.Split('|').ToList<string>();
            }
            if (!String.IsNullOrEmpty(TargetIdWhiteList))
            {
                mod.TargetIdWhiteList = TargetIdWhiteList.Split('|').ToList<string>();
            }
            if (!String.IsNullOrEmpty(ActionIdBlackList))
            {
                mod.ActionIdBlackList = ActionIdBlackList.Split('|').ToList<string>();
            }
            if (!String.IsNullOrEmpty(ActionIdWhiteList))
            {
                mod.ActionIdWhiteList = ActionIdWhiteList.Split('|').ToList<string>();
            }
            if (!String.IsNullOrEmpty(ActionSourceBlackList))
            {
                mod.ActionSourceBlackList = ActionSourceBlackList.Split('|').ToList<string>();
            }
            if (!String.IsNullOrEmpty(ActionSourceWhiteList))
            {
                mod.ActionSourceWhiteList = ActionSourceWhiteList.Split('|').ToList<string>();
            }
            if (!String.IsNullOrEmpty(ActionTypeBlackList))
            {
                mod.ActionTypeBlackList = ActionTypeBlackList.Split('|').ToList<string>();
            }
            if (!String.IsNullOrEmpty(ActionTypeWhiteList))
            {
                mod.ActionTypeWhiteList = ActionTypeWhiteList.Split('|').ToList<string>();
            }

            if (!String.IsNullOrEmpty(OutputFile))
            {
                // Only the folder part is created when missing; a bare file name has an empty
                // folder part and is saved relative to the current directory.
                var outputDirectory = Path.GetDirectoryName(OutputFile);
                if (!String.IsNullOrEmpty(outputDirectory))
                {
                    Directory.CreateDirectory(outputDirectory);
                }
                mod.Save(OutputFile);
            }

            // The mod is written to the pipeline whether or not it was saved.
            WriteObject(mod);
        }
    }
}
