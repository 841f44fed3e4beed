using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Web;

namespace SourceCode.Install.Package.Actions.IIS
{
    /// <summary>
    /// Sets the user and password for an app pool 
    /// </summary>
    public class SetAppPoolUser : RetryableAction
    {
        /// <summary>
        /// Gets/Sets the Target Parameters for the Target in this script.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("AppPoolName", true) { Required = true },
            new TargetParameter("User", true) { Required = true },
            new TargetParameter("Password", true) { Required = true }
        };

        /// <summary>
        /// Creates a new instance of SetAppPoolUser.
        /// </summary>
        public SetAppPoolUser()
        {
            // Runs through the retry mechanism, so a failed attempt repeats the whole call.
            this.RetryMethod = this.AssociateAppPool;
        }

        private bool AssociateAppPool(Target target)
        {
            Log.Write("Start setting app pool user and password.");
            string appPoolName = target.GetValue(TargetParameters["AppPoolName"]);
            string user = target.GetValue(TargetParameters["User"]);
            string password = target.GetValue(TargetParameters["Password"]);

            // The password goes only to AppPool.SetUserAndPassword and is never logged here.
            // Unlike SetAppPoolSetting, the result skips LogWarningsErrors.
            bool successful = AppPool.SetUserAndPassword(appPoolName, user, password);

            Log.Write("Done setting app pool user and password.");
            return successful;
        }
    }
}
