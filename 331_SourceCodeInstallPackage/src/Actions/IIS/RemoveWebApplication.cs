using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Web;

namespace SourceCode.Install.Package.Actions.IIS
{
    /// <summary>
    /// Removes a web application on a specified site.
    /// </summary>
    public class RemoveWebApplication : ActionBase
    {
        /// <summary>
        /// Gets/Sets the Target Parameters for the Target in this script.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("ParentSiteName", true) { Required = true },
            new TargetParameter("VirtualPath", true) { Required = true }
        };

        /// <summary>
        /// Executes the target.
        /// </summary>
        /// <param name="target">The target to be executed.</param>
        /// <returns>A boolean indicating success or failure.</returns>
        public override bool Execute(Target target)
        {
            Log.WriteIndent("Start.");

            string parentSiteName = target.GetValue(TargetParameters["ParentSiteName"]);
            string virtualPath = target.GetValue(TargetParameters["VirtualPath"]);

            // The result of Application.Remove is returned as is. This action adds no existence
            // check and no retry.
            bool result = Application.Remove(parentSiteName, virtualPath);

            Log.WriteUnindent("End.");
            return result;
        }
    }
}
