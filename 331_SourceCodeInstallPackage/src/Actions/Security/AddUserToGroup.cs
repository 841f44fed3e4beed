/*
 * Adds a user to a group through the directory services helper, reading the user and group names
 * from the target's parameters.
 */
namespace SourceCode.Install.Package.Actions.Security
{
    using SourceCode.Install.Logging;
    using SourceCode.Install.Package.Targets;
    using SourceCode.Install.Security;

    public class AddUserToGroup : ActionBase
    {
        #region Properties
        public override TargetParameterCollection TargetParameters { get; set; } = new()
        {
            new TargetParameter("UserName", true),
            new TargetParameter("Group", true)
        };
        #endregion

        #region Methods
        public override bool Execute(Target target)
        {
            Log.Write($"Start action: {GetType().Name}");
            var userName = target.GetValue(TargetParameters["UserName"], true);
            var groupName = target.GetValue(TargetParameters["Group"], true);

            // The helper's result is logged and returned unchanged; nothing here catches an
            // exception it throws, so that goes to the caller.
            var success = DirectoryServices.AddUserToGroup(userName, groupName);

            Log.Write($"Done with action: {GetType().Name}. Success: {success}");

            return success;
        }
        #endregion
    }
}
