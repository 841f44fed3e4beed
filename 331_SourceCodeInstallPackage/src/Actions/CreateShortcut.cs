/*
 * Creates a Start Menu shortcut from target parameters and deletes it again on uninstall. Execute
 * builds the folder from the Start Menu programs directory plus ShortcutLocation, makes sure the
 * name ends in ".lnk" and deletes any existing file of that name. When the icon points at an
 * executable, it first extracts that executable's icon into a sibling ".ico" file. For one
 * specific target id it also writes the new shortcut path into a PowerShell script under the
 * install directory. Uninstall removes the shortcut, then removes the folder if it is left empty.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using SourceCode.Install.IO;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Package.Actions
{
    public class CreateShortcut : ActionBase, IUninstallAble
    {

        /// <summary>
        /// ShortcutLocation defaults to a fixed subfolder name under the Start Menu programs
        /// folder. ShortCutArguments is the only parameter marked not required.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("ShortcutName", true),
            new TargetParameter("ShortcutIcon", true) { DesiredvalueType = DesiredValueType.File },
            new TargetParameter("ShortcutDestination", true),
            new TargetParameter("ShortCutArguments", true) { Required = false },
            new TargetParameter("ShortcutLocation", true) { DefaultValue = "CALRELIO belbera"}
        };

        public override bool Execute(ITarget target)
        {
            Log.WriteIndent("Start Create Shortcut");
            Target t = target as Target;
            bool success;
            try
            {
                string shortcutDestination = t.GetValue(TargetParameters["ShortcutDestination"]);
                string shortcutDir = Path.Combine(DefaultFolderPaths.GetStartMenuProgramsDir(), t.GetValue(TargetParameters["ShortcutLocation"]));

                string shortcutIconPath = t.GetValue(TargetParameters["ShortcutIcon"]);
                // Example: "C:\App\tool.EXE" matches after lowercasing, and the icon is saved as
                // "C:\App\tool.ico" by dropping the last four characters and adding ".ico".
                if (shortcutIconPath.ToLower().EndsWith(".exe"))
                {
                    Log.Write("Icon path is pointing to an exe, attempt to extract icon from file.");
                    string newIconPath = shortcutIconPath.Substring(0, shortcutIconPath.Length - 4) + ".ico";
                    // FileMode.Create overwrites an existing .ico file.
                    using (FileStream destinationFileStream = new FileStream(newIconPath, FileMode.Create))
                    {
                        Icon.ExtractAssociatedIcon(shortcutIconPath).Save(destinationFileStream);
                    }
                    shortcutIconPath = newIconPath;
                    Log.Write("New Icon: {0}", newIconPath);
                }

                string shortcutArguments = t.GetValue(TargetParameters["ShortCutArguments"]);

                //Remove lnk from shortcut name, append back on
                var shortcutName = t.GetValue(TargetParameters["ShortcutName"]);
                // The check ignores case, so "App.LNK" stays as it is while "App" becomes
                // "App.lnk".
                if (!shortcutName.ToLower().EndsWith(".lnk"))
                {
                    shortcutName = shortcutName + ".lnk";
                }
                string shortcutInfo = System.IO.Path.Combine(shortcutDir, shortcutName);
                // Any existing shortcut is deleted first, so the new one replaces it.
                IOHelper.DeleteFile(shortcutInfo);
                // success is the shell helper's return value; the script edit below cannot change
                // it.
                success = WindowsShellFunctions.CreateShortcut(
                    shortcutInfo,
                    shortcutDestination,
                    shortcutArguments,
                    shortcutIconPath);


                // The script path is built by plain string concatenation, so INSTALLDIR has to end
                // with a path separator.
                if (target.ID == "CreateShortcut - CALRELIO Server")
                {
                    ReplaceShortcutPathInPSScript(shortcutInfo, ActionVariables["[INSTALLDIR]"].Value + "Setup\\Powershell\\CALRELIO belbera Server (Service Account).ps1");
                }
            }
            catch (Exception ex)
            {
                success = false;
                Log.Write("Failed to create shortcut: {0}", ex.ToString());
            }
            Log.WriteUnindent("End Create Shortcut, result: {0}", success);
            return success;
        }

        /// <summary>
        /// Uses the same folder and name rules as Execute, so it targets the file Execute created.
        /// </summary>
        public bool Uninstall(Target target)
        {
            Log.Write("Start uninstall Shortcuts");
            bool success = false;
            Target t = target as Target;
            string shortcutDir = Path.Combine(DefaultFolderPaths.GetStartMenuProgramsDir(), t.GetValue(TargetParameters["ShortcutLocation"]));
            //Remove lnk from shortcut name, append back on
            var shortcutName = t.GetValue(TargetParameters["ShortcutName"]);
            if (!shortcutName.ToLower().EndsWith(".lnk"))
            {
                shortcutName = shortcutName + ".lnk";
            }

            Log.Write("Removing {0} from {1}", shortcutName, shortcutDir);

            try
            {
                // A thrown exception and a false return are both logged as not deleted.
                success = IOHelper.DeleteFile(System.IO.Path.Combine(shortcutDir, shortcutName));
            }
            catch
            {
                success = false;
            }
            Log.Write("Shortcut deleted: {0}", success);
            // The folder is removed only when it holds no files and no subfolders. This check runs
            // whether or not the delete succeeded.
            if (!Directory.EnumerateFiles(shortcutDir).Any() && !Directory.EnumerateDirectories(shortcutDir).Any())
            {
                IOHelper.DeleteFolder(shortcutDir);
            }
            return success;
        }


        /// <summary>
        /// Reads the whole script, replaces every occurrence of the placeholder token with the
        /// shortcut path, and writes the file back. Failures are only logged, so they never fail
        /// the action.
        /// </summary>
        private void ReplaceShortcutPathInPSScript(string shortcutPath, string scriptPath)
        {
            Log.Write("Start replacing the shortcut path in the PS Script.");

            try
            {
                string scriptData = null;
                using (var reader = new StreamReader(scriptPath))
                {
                    scriptData = reader.ReadToEnd();
                    reader.Close();
                }

                scriptData = scriptData.Replace("[K2SERVERSHORTCUT]", shortcutPath);
                File.WriteAllText(scriptPath, scriptData);

                Log.Write("Done replacing the shortcut path in the PS Script.");
            }
            catch (Exception e)
            {
                Log.Write("Could not replace the shortcut path in the PS Script. Excpetion: {0}", e.Message);
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public CreateShortcut()
        {
        }
    }
}
