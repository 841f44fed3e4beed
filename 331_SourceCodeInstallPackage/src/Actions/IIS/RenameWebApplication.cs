/*
 * Renames a web application's path inside an IIS site by running an appcmd set app command. It
 * first normalises both paths with Helper.FixVirtualPath and checks that the application exists.
 * Every outcome, including a thrown exception, goes through LogWarningsErrors, and its result is
 * what Execute returns.
 */
using System;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Web;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Package.Actions.IIS
{
    /// <summary>
    /// Renames an existing Web Application.
    /// </summary>
    public class RenameWebApplication : ActionBase
    {
        /// <summary>
        /// Gets/Sets the Target Parameters for the Target in this script.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("SiteName", true) { Required = true },
            new TargetParameter("WebAppVirtualPath", true) { Required = true },
            new TargetParameter("NewPath", true) { Required = true }
        };

        /// <summary>
        /// Executes the target.
        /// </summary>
        /// <param name="target">The target to be executed.</param>
        /// <returns>A boolean indicating success or failure.</returns>
        public override bool Execute(Target target)
        {
            Log.Write("Start.");
            var successful = false;

            string site = target.GetValue(TargetParameters["SiteName"]);
            string path = Helper.FixVirtualPath(target.GetValue(TargetParameters["WebAppVirtualPath"]));
            string newPath = Helper.FixVirtualPath(target.GetValue(TargetParameters["NewPath"]));

            try
            {
                // Each value is wrapped in double quotes on the command line, so a quote inside
                // one would split the argument. Such input is skipped and leaves the result false.
                if ($"{site}{path}{newPath}".Contains("\""))
                {
                    Log.Write("Site and application paths cannot contain double quotes, skipping.");
                }
                else if (Application.Exists(site, path) && path != "/")
                {
                    // Reached only for an existing application other than the site root "/".
                    // Example: site "Web", path "/old" and new path "/new" give set app "Web/old"
                    // -path:"/new".
                    successful = ProcessWrapper.ExecuteSimpleAppCmd($"set app \"{site}{path}\" -path:\"{newPath}\"");
                }
                else
                {
                    Log.Write($"Site/Application not found to rename: '{site}{path}', skipping.");
                }
            }
            catch (Exception ex)
            {
                // Lookup or command failures are logged, not rethrown, and leave successful false.
                Log.Write($"Could not rename '{path}' to '{newPath}'. Exception: {ex.Message}");
            }

            successful = LogWarningsErrors(successful, target);

            Log.Write("Done.");
            return successful;
        }
    }
}
