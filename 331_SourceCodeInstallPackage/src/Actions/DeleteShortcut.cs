/*
 * Removes a Start Menu shortcut named by ShortcutName under the ShortcutLocation folder, then
 * deletes that folder when no files remain anywhere inside it. The name is used exactly as given,
 * with no ".lnk" appended, and the action always returns true.
 */
using System.IO;
using System.Linq;
using SourceCode.Install.IO;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Package.Actions
{
    public class DeleteShortcut : ActionBase
    {

        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("ShortcutName", true),
            new TargetParameter("ShortcutLocation", true) { DefaultValue = "CALRELIO belbera" }
        };

        public override bool Execute(ITarget target)
        {
            Log.WriteIndent("Start Delete Shortcut");
            Target t = target as Target;
            string shortcutName = t.GetValue(TargetParameters["ShortcutName"]);
            string shortcutDest = Path.Combine(Path.Combine(DefaultFolderPaths.GetStartMenuProgramsDir(), t.GetValue(TargetParameters["ShortcutLocation"])), shortcutName);
            IOHelper.DeleteFile(shortcutDest);
            var conatinerDir = Path.GetDirectoryName(shortcutDest);
            // Counts files in all subfolders, so a folder that holds only empty subfolders is
            // removed too.
            if (Directory.Exists(conatinerDir) && !Directory.EnumerateFiles(conatinerDir, "*", SearchOption.AllDirectories).Any())
            {
                IOHelper.DeleteFolder(conatinerDir);
            }
            Log.WriteUnindent("End Delete Shortcut");
            return true;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public DeleteShortcut()
        {
        }
    }
}
