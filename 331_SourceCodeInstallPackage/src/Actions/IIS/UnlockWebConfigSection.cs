using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Web;

namespace SourceCode.Install.Package.Actions.IIS
{
    /// <summary>
    /// Unlocks an IIS Config Section
    /// </summary>
    public class UnlockWebConfigSection : ActionBase
    {
        /// <summary>
        /// Gets/Sets the Target Parameters for the Target in this script.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("URL", true) { Required = false },
            new TargetParameter("Section", true),
            new TargetParameter("UnlockLevel", true)
        };

        /// <summary>
        /// Executes the target.
        /// </summary>
        /// <param name="target">The target to be executed.</param>
        /// <returns>A boolean indicating success or failure.</returns>
        public override bool Execute(Target target)
        {
            Log.Write("Start");
            // The initial true is always overwritten by the result of UnlockConfigSection.
            var success = true;
            var siteName = target.GetValue(this.TargetParameters["URL"]);
            var section = target.GetValue(this.TargetParameters["Section"]);
            var unlockLevel = target.GetValue(this.TargetParameters["UnlockLevel"]);

            // A non-empty URL is wrapped in double quotes, for example Default Web Site becomes
            // "Default Web Site". An empty URL stays empty, so the unlock applies without a site
            // path.
            siteName = !string.IsNullOrEmpty(siteName) ? $"\"{siteName}\"" : string.Empty;
            success = WebConfig.UnlockConfigSection(siteName, section, unlockLevel);

            Log.Write($"Done. Successful: {success}");
            return success;
        }
    }
}
