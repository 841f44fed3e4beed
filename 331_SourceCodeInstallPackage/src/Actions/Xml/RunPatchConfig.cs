/*
 * Runs the base install for the target, then applies the installed file as a config patch. The
 * file at Destination/Name is read as a patch definition that names a target config file. That
 * target is backed up under the temp folder, and the patch then runs with all store variables.
 * Patching errors arrive through an event that sets a flag, and the action succeeds only if no
 * error was reported. Uninstall does nothing and reports success.
 */
using System;
using System.IO;
using System.Xml.Linq;
using SourceCode.Install.IO;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Actions.IO;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Package.Actions.Xml
{
    public class RunPatchConfig : InstallFile
    {
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("Destination", true) {DesiredvalueType = DesiredValueType.Folder}
        };

        /// <summary>
        /// Only the exception handler sets this flag, and nothing here clears it, so it stays true
        /// for later calls on the same instance.
        /// </summary>
        private bool _hasLoggedError;

        public override bool Uninstall(Target target) => true;

        public override bool Execute(Target target)
        {
            var t = target;
            Install(t, this);
            // The patch file is expected in the Destination folder under the action's Name. For
            // example, Destination C:\App and Name web.patch give C:\App\web.patch.
            return PatchConfigFiles(Path.Combine(t.GetValue(TargetParameters["Destination"], true), Name));
        }

        private static void FilePatchingStatus(object sender, FilenameEventArgs e)
        {
            Log.Write("The following file is being patched: {0}", e.Filename);
        }

        /// <summary>
        /// This method constructs a PatchInformation object and patches the config files
        /// </summary>
        private bool PatchConfigFiles(string file)
        {
            Log.WriteIndent("Start PatchConfigFiles: {0}", file);
            BackupTargetFile(file);
            var patchInfo = new PatchInformation();
            patchInfo.AddPatch(file);
            patchInfo.AddVariables(Store.Variables);
            patchInfo.ExceptionOccurred += PatchingExceptionOccured;
            patchInfo.PatchingFile += FilePatchingStatus;
            Log.Write("Patching config files...");
            patchInfo.Run();
            Log.Write("Finished patching config files.");
            Log.WriteUnindent("End PatchConfigFiles, Error found: {0}", _hasLoggedError);
            // Success depends only on whether the exception event fired during Run.
            return !_hasLoggedError;
        }

        private void BackupTargetFile(string file)
        {
            try
            {
                //Back up the target files before patching them...
                Log.Write("Start backing up target file.");
                var xml = XDocument.Load(file);
                var targetFile = Store.Variables.ReplaceVariables(xml.Root.Attribute("target").Value, false);
                Log.Write("Target file name: {0}", targetFile);
                // The target's path root is replaced with the fixed backup folder name and
                // combined with the temp folder. For example, C:\Site\web.config becomes the temp
                // folder plus "CALRELIO Backup\Site\web.config".
                var backedUpFile = targetFile.Replace(Path.GetPathRoot(targetFile), @"CALRELIO Backup\");
                backedUpFile = Path.Combine(Path.GetTempPath(), backedUpFile);
                IOHelper.CopyFile(targetFile, backedUpFile, true);
                Log.Write("Done backing up target file.");
            }
            catch (Exception ex)
            {
                // A failed backup is logged only as a plain message, so it does not set the error
                // flag and patching still goes ahead.
                Log.Write("Could not backup the target file. Exception: {0}", ex.Message);
            }
        }

        private void PatchingExceptionOccured(object sender, InstallExceptionEventArgs e)
        {
            Log.WriteError("Config patch exception: {0}", e.Exception);
            _hasLoggedError = true;
        }
    }
}
