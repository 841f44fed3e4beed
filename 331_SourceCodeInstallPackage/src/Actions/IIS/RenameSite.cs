using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Web;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Package.Actions.IIS
{
    /// <summary>
    /// Renames an existing Site.
    /// </summary>
    public class RenameSite : ActionBase
    {
        /// <summary>
        /// Gets/Sets the Target Parameters for the Target in this script.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("CurrentName", true) { Required = true },
            new TargetParameter("NewName", true) { Required = true }
        };

        /// <summary>
        /// Executes the target.
        /// </summary>
        /// <param name="target">The target to be executed.</param>
        /// <returns>A boolean indicating success or failure.</returns>
        public override bool Execute(Target target)
        {
            Log.Write("Start rename Site");

            var successful = false;

            string currentName = target.GetValue(TargetParameters["CurrentName"]);
            string newName = target.GetValue(TargetParameters["NewName"]);

            // The names are placed in double quotes on the appcmd command line, so a quote in
            // either name is rejected before the command is built.
            if ($"{currentName}{newName}".Contains("\""))
            {
                Log.Write("Site names cannot contain double quotes, skipping.");
            }
            else if (Website.Exists(currentName))
            {
                successful = ProcessWrapper.ExecuteSimpleAppCmd($"set site \"{currentName}\" -name:\"{newName}\"");
            }
            else
            {
                Log.Write($"Site not found to rename: '{currentName}', skipping.");
            }

            // LogWarningsErrors has the final say on the returned value, including for the skipped
            // paths.
            successful = LogWarningsErrors(successful, target);

            Log.Write("Done renaming Site.");
            return successful;
        }
    }
}
