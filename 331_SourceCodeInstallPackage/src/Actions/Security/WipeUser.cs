/*
 * Removes a user's data through UserHelper, using the user name and connection string loaded from
 * the target. Populate must run first so that InputTokens is filled.
 */
namespace SourceCode.Install.Package.Actions.Security
{
    using Database;
    using SourceCode.Install.Logging;
    using SourceCode.Install.Package.Actions.Authorization.K2UserManagement;
    using SourceCode.Install.Package.Targets;

    public class WipeUser : SimpleAction
    {
        #region Fields
        public WipeUser.Tokens InputTokens = new();
        #endregion

        #region Properties
        public override TargetParameterCollection TargetParameters => InputTokens.TargetParameters;
        #endregion

        #region Classes
        /// <summary>
        /// Inherits the ConnectionString that Execute passes to the helper.
        /// </summary>
        public class Tokens : SqlTokenPayload
        {
            #region Properties
            [InputParameter("User"),
             Required]
            public string User { get; set; }
            #endregion
        }
        #endregion

        #region Methods
        public override bool Execute()
        {
            // The helper's false result is logged as an error and makes the action fail.
            if (!UserHelper.WipeUser(InputTokens.User, InputTokens.ConnectionString))
            {
                Log.WriteError("Could not clear user.");
                return false;
            }

            return true;
        }

        public override bool Populate(Target target)
        {
            return InputTokens.Load(target);
        }
        #endregion
    }
}
