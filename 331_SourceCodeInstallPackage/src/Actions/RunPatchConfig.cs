using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SourceCode.Install.IO;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Package.Actions
{
    /// <summary>
    /// This is a wrapper around the ConfigPatch binary,
    /// for a more complete explanation on what this does 
    /// look at the binary's documentation.
    /// </summary>
    public class RunPatchConfig : InstallFile, ISpecialVariableStorage
    {
        /// <summary>
        /// Set by the exception event handler during Run; it is never reset, so an error stays
        /// reported for the life of this instance.
        /// </summary>
        private bool _hasLoggedError;

        /// <summary>
        /// No uninstall
        /// </summary>
        /// <returns></returns>
        public override bool Uninstall(ITarget target)
        {
            // Do nothing
            return true;
        }

        /// <summary>
        /// Installs the patch definition file and applies it to its target configuration file.
        /// </summary>
        /// <returns></returns>
        public override bool Execute(ITarget target)
        {
            Target t = target as Target;
            // The definition file is installed first because PatchConfigFiles reads it from
            // Destination plus Name.
            Install(t, this);

            return PatchConfigFiles(Path.Combine(t.GetValue(TargetParameters["Destination"]),Name));
        }

        /// <summary>
        /// Get special variables.
        /// </summary>
        /// <returns>List containing all the special variable contained in the one FileData object.</returns>
        public List<string> GetSpecialVariables()
        {
            // Lists the variables the patch definition requires, so the values can be supplied
            // before patching.
            return VariableCollection.ParseRequiredVariables(GetStringData(false)).ToList();
        }

        /// <summary>
        /// Logs the name of the file being patched.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Extra filename event arguments.</param>
        private static void FilePatchingStatus(object sender, FilenameEventArgs e)
        {
            Log.Write("The following file is being patched: {0}", e.Filename);
        }

        /// <summary>
        /// Patches the config files.
        /// </summary>
        /// <returns>True if successful, false if unsuccessful.</returns>
        private bool PatchConfigFiles(string file)
        {
            Log.WriteIndent("Start PatchConfigFiles: {0}", file);

            // backup file
            BackupTargetFile(file);
            PatchInformation p = new PatchInformation();
            p.AddPatch(file);
            if (ActionVariables != null)
            {
                p.AddVariables(ActionVariables);
            }
            // Handlers are attached before Run, because errors are only reported through
            // ExceptionOccurred and not by the return value.
            p.ExceptionOccurred += PatchingExceptionOccured;
            p.PatchingFile += FilePatchingStatus;
            Log.Write("Patching config files...");
            p.Run();
            Log.Write("Finished patching config files.");

            Log.WriteUnindent("End PatchConfigFiles, Error found: {0}", _hasLoggedError);
            return !_hasLoggedError;
        }

        private void BackupTargetFile(string file)
        {
            try
            {
                Log.Write("Start backing up target file.");
                // get the target file from the file definition.
                XDocument xi = XDocument.Load(file);
                // The definition's root "target" attribute names the configuration file, and
                // variables in it are resolved first.
                string targetFile = ActionVariables.ReplaceVariables(xi.Root.Attribute("target").Value,false);

                Log.Write("Target file name: {0}", targetFile);
                // create a backup name for the target file.
                string backupTargetFile = targetFile.Replace(Path.GetPathRoot(targetFile), @"CALRELIO Backup\");
                backupTargetFile = Path.Combine(Path.GetTempPath(), backupTargetFile);
                IOHelper.CopyFile(targetFile, backupTargetFile, true);

                Log.Write("Done backing up target file.");
            }
            catch (Exception ex)
            {
                Log.Write("Could not backup the target file. Exception: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Handles the exceptions when occurring.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Extra exception event arguments.</param>
        private void PatchingExceptionOccured(object sender, InstallExceptionEventArgs e)
        {
            Log.WriteError($"Config patch exception: {e.Exception}");
            _hasLoggedError = true;
        }

        /// <summary>
        /// Specification for the action created.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection {
            new TargetParameter("Destination", true)
            {
                DesiredvalueType = DesiredValueType.Folder,
            }
        };
    }
}
