/*
 * Creates a Start Menu shortcut under Programs and removes it on uninstall. Execute resolves the
 * folder from ShortcutLocation, turns an .exe icon into a .ico file beside it, forces a .lnk name,
 * deletes any existing link and builds a new one. For one specific target ID it also writes the
 * shortcut path into a PowerShell script under the install directory. Uninstall rebuilds the same
 * path from the same parameters, deletes the link, and removes the folder only when no files or
 * subfolders are left. Failures on either path are caught and reported as false.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using SourceCode.Install.IO;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Package.Actions.Windows
{
    public class CreateShortcut : ActionBase, IUninstallAble
    {
        /// <summary>
        /// ShortcutLocation defaults to CALRELIO, a subfolder of the Start Menu Programs directory.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {   new TargetParameter("ShortcutName"),
            new TargetParameter("ShortcutIcon"){DesiredvalueType=DesiredValueType.File},
            new TargetParameter("ShortcutDestination"),
            new TargetParameter("ShortCutArguments") { Required = false },
            new TargetParameter("ShortcutLocation") { DefaultValue = "CALRELIO" } };

        public override bool Execute(Target target)
        {
            Log.WriteIndent("Start Create Shortcut");

            var currentTarget = target;
            bool retval;
            try
            {
                var sourcePath = currentTarget.GetValue(TargetParameters["ShortcutDestination"]);
                var destinationPath = Path.Combine(DefaultFolderPaths.GetStartMenuProgramsDir(), currentTarget.GetValue(TargetParameters["ShortcutLocation"]));
                var shortcutIcon = currentTarget.GetValue(TargetParameters["ShortcutIcon"]);
                // Example: C:\App\tool.exe becomes C:\App\tool.ico. FileMode.Create overwrites any
                // existing .ico with that name, and the shortcut then uses the .ico.
                if (shortcutIcon.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                {
                    Log.Write("Icon path is pointing to an exe, attempt to extract icon from file.");
                    var icoFilePath = shortcutIcon.Substring(0, shortcutIcon.Length - 4) + ".ico";
                    using (FileStream fs = new FileStream(icoFilePath, FileMode.Create))
                    {
                        Icon.ExtractAssociatedIcon(shortcutIcon).Save(fs);
                    }

                    shortcutIcon = icoFilePath;
                    Log.Write("New Icon: {0}", icoFilePath);
                }

                var shortcutArguments = currentTarget.GetValue(TargetParameters["ShortCutArguments"]);
                var shortcutName = currentTarget.GetValue(TargetParameters["ShortcutName"]);
                // A name like Server becomes Server.lnk, while Server.LNK is kept as is.
                if (!shortcutName.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase))
                {
                    shortcutName = shortcutName + ".lnk";
                }
                var shortcutPath = Path.Combine(destinationPath, shortcutName);
                // Deleting first means each run starts with no link at that path.
                IOHelper.DeleteFile(shortcutPath);

                retval = WindowsShellFunctions.CreateShortcut(
                    shortcutPath,
                    sourcePath,
                    shortcutArguments,
                    shortcutIcon);

                // Only a target whose ID equals this exact string triggers the script update.
                // Failures there are logged inside ReplaceShortcutPathInPSScript and do not change
                // retval.
                if (target.ID == "CreateShortcut - CALRELIO Server")
                {
                    // The script path is appended to the INSTALLDIR value with no separator added.
                    ReplaceShortcutPathInPSScript(shortcutPath, $"{VariableStore.Store.GetVariable("[INSTALLDIR]")}Setup\\Powershell\\CALRELIO Server (Service Account).ps1");
                }
            }
            catch (Exception ex)
            {
                retval = false;
                Log.Write("Failed to create shortcut: {0}", ex.Message);
            }

            Log.WriteUnindent("End Create Shortcut, result: {0}", retval);

            return retval;
        }

        public bool Uninstall(Target target)
        {
            Log.Write("Start uninstall Shortcuts");

            bool retval = false;
            var currentTarget = target;

            var destinationPath = Path.Combine(DefaultFolderPaths.GetStartMenuProgramsDir(), currentTarget.GetValue(TargetParameters["ShortcutLocation"]));
            var shortcutName = currentTarget.GetValue(TargetParameters["ShortcutName"]);

            // The ToLower check accepts the same suffixes as the case-insensitive test in Execute.
            if (!shortcutName.ToLower().EndsWith(".lnk"))
            {
                shortcutName += ".lnk";
            }

            Log.Write("Removing {0} from {1}", shortcutName, destinationPath);

            try
            {
                retval = IOHelper.DeleteFile(Path.Combine(destinationPath, shortcutName));
                Log.Write("Shortcut deleted: {0}", retval);

                //Only delete the Shortcuts directory if it is empty...
                if (Directory.Exists(destinationPath) && !Directory.EnumerateFiles(destinationPath).Any() && !Directory.EnumerateDirectories(destinationPath).Any())
                {
                    IOHelper.DeleteFolder(destinationPath);
                }
            }
            catch
            {
                retval = false;
            }

            return retval;
        }
        /// <summary>
        /// Reads the whole script, replaces every [K2SERVERSHORTCUT] token with the shortcut path,
        /// and writes the text back over the file. A script without the token is rewritten
        /// unchanged. Errors are logged, not thrown.
        /// </summary>
        private void ReplaceShortcutPathInPSScript(string shortcutPath, string scriptPath)
        {
            Log.Write("Start replacing the shortcut path in the PS Script.");
            try
            {
                string text;
                using (StreamReader streamReader = new StreamReader(scriptPath))
                {
                    text = streamReader.ReadToEnd();
                    streamReader.Close();
                }
                text = text.Replace("[K2SERVERSHORTCUT]", shortcutPath);
                File.WriteAllText(scriptPath, text);
                Log.Write("Done replacing the shortcut path in the PS Script.");
            }
            catch (Exception ex)
            {
                Log.Write("Could not replace the shortcut path in the PS Script. Excpetion: {0}", ex.Message);
            }
        }
    }
}
