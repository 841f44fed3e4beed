using SourceCode.Install.Package.Targets;
using System;

namespace SourceCode.Install.Package.Actions.Authorization
{
    /// <summary>
    /// Grants rights on the role to the identity
    /// </summary>
    public class GrantRoleRights : AuthorizationBase
    {
        /// <summary>
        /// Executes this action using the given target.
        /// </summary>
        /// <param name="target">The target to execute against.</param>
        /// <returns><i>True</i> if target were executed successfully, otherwise <i>False</i>.</returns>
        public override bool ExecuteTarget(Target target)
        {
            string roleName = target.GetValue(TargetParameters["RoleName"], true);
            string identityName = target.GetValue(TargetParameters["IdentityName"], true);
            SourceCode.Hosting.Server.Interfaces.IdentityType identityType = Enum.TryParse(target.GetValue(TargetParameters["IdentityType"], true), out SourceCode.Hosting.Server.Interfaces.IdentityType id) ? id : SourceCode.Hosting.Server.Interfaces.IdentityType.Group;
            string rights = target.GetValue(TargetParameters["Rights"], true);

            // Rights defaults to "Modify|View", which shows that several rights are joined with
            // '|'.
            GrantRoleRight(roleName, identityName, identityType, rights);
            return true;
        }

        /// <summary>
        /// Action's target parameters.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("RoleName", true) { Required = true },
            new TargetParameter("IdentityName", true) { Required = true },
            new TargetParameter("IdentityType", true) { Required = true },
            new TargetParameter("Rights", true) { DefaultValue = "Modify|View", Required = true }
        };
    }
}
