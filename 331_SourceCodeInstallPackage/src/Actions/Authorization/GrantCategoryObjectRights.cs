using SourceCode.Install.Package.Targets;
using System;

namespace SourceCode.Install.Package.Actions.Authorization
{
    /// <summary>
    /// Grants rights on the category object to the Identity.
    /// </summary>
    public class GrantCategoryObjectRights : AuthorizationBase
    {
        /// <summary>
        /// Executes this action using the given target.
        /// </summary>
        /// <param name="target">The target to execute against.</param>
        /// <returns><i>True</i> if target were executed successfully, otherwise <i>False</i>.</returns>
        public override bool ExecuteTarget(Target target)
        {
            string categorySystemName = target.GetValue(TargetParameters["CategorySystemName"], true);
            string categoryFullPath = target.GetValue(TargetParameters["CategoryFullPath"], true);
            string identityName = target.GetValue(TargetParameters["IdentityName"], true);
            // An IdentityType that is missing or not a known enum name falls back to User, not
            // Group. A misspelt value therefore targets a user silently instead of failing.
            SourceCode.Hosting.Server.Interfaces.IdentityType identityType = Enum.TryParse(target.GetValue(TargetParameters["IdentityType"], true), out SourceCode.Hosting.Server.Interfaces.IdentityType id) ? id : SourceCode.Hosting.Server.Interfaces.IdentityType.User;
            // Rights stays a string here, unlike the hex-parsed masks in other actions, so its
            // format is whatever the base helper accepts.
            string rights = target.GetValue(TargetParameters["Rights"], true);

            // Any exception from the grant propagates to the caller. The action returns true only
            // when the call completes.
            GrantCategoryObjectRight(categorySystemName, categoryFullPath, identityName, identityType, rights);
            return true;
        }

        /// <summary>
        /// Action's target parameters.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("CategorySystemName", true) { Required = true },
            new TargetParameter("CategoryFullPath", true) { Required = true },
            new TargetParameter("IdentityName", true) { Required = true },
            new TargetParameter("IdentityType", true) { Required = true },
            new TargetParameter("Rights", true) { Required = true }
        };
    }
}
