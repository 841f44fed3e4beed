/*
 * Deletes the folder given by the Location parameter. When IOHelper.DeleteFolder reports failure,
 * it registers a machine-wide RunOnce command that removes the folder with rmdir /s /q at the next
 * logon. Execute fails only when the target is not a Target; a deferred delete still counts as
 * success.
 */
using System;
using Microsoft.Win32;
using SourceCode.Install.IO;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Package.Actions
{
    /// <summary>
    /// This action will cleanup CALRELIO belbera Platform
    /// </summary>
    public class FolderCleanup : ActionBase
    {
        /// <summary>
        /// This function executes the folder cleanup.
        /// </summary>
        /// <param name="target">The execution target.</param>
        /// <returns>True if successful, false if unsuccessful.</returns>
		public override bool Execute(ITarget target)
        {
            Log.Write("Start FolderCleanup");
            if (!(target is Target t))
            {
                Log.Write("Invalid target, cannot do cleanup");
                return false;
            }
            string folder = t.GetValue(TargetParameters["Location"]);
            if (!IOHelper.DeleteFolder(folder))
            {
                Log.Write("Could not delete folder, flag folder to delete on next restart. ");
                CreateRunOnceKey(folder);
            }
            Log.Write("Folder cleanup complete");
            return true;
        }

        /// <summary>
        /// Each call adds a new value under HKLM RunOnce; the GUID in its name keeps several
        /// deferred deletes from overwriting each other, and the quotes around the folder keep
        /// paths with spaces intact. Writing under HKLM needs administrative rights.
        /// </summary>
        private static void CreateRunOnceKey(string folder)
        {
            string keyName = $"RemoveK2Folder - {Guid.NewGuid()}";
            string keyValue = $"cmd /c rmdir /s /q \"{folder}\"";
            RegistryKey runOnce = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce\");
            runOnce.SetValue(keyName, keyValue);
        }



        /// <summary>
        /// Specification for the action created.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection {
             new TargetParameter("Location", true),
        };
    }
}
