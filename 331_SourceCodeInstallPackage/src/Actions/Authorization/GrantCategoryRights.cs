using SourceCode.Install.Package.Targets;
using System;

namespace SourceCode.Install.Package.Actions.Authorization
{
    /// <summary>
    /// Grants rights on the category to the identity.
    /// </summary>
    public class GrantCategoryRights : AuthorizationBase
    {
        /// <summary>
        /// Executes this action using the given target.
        /// </summary>
        /// <param name="target">The target to execute against.</param>
        /// <returns><i>True</i> if target were executed successfully, otherwise <i>False</i>.</returns>
        public override bool ExecuteTarget(Target target)
        {
            string categorySystemName = target.GetValue(TargetParameters["CategorySystemName"], true);
            // CategoryFullPath is optional here, unlike in the category-object actions, so it may
            // reach the helper as null or empty.
            string categoryFullPath = target.GetValue(TargetParameters["CategoryFullPath"], true);
            string identityName = target.GetValue(TargetParameters["IdentityName"], true);
            SourceCode.Hosting.Server.Interfaces.IdentityType identityType = Enum.TryParse(target.GetValue(TargetParameters["IdentityType"], true), out SourceCode.Hosting.Server.Interfaces.IdentityType id) ? id : SourceCode.Hosting.Server.Interfaces.IdentityType.Group;
            string rights = target.GetValue(TargetParameters["Rights"], true);

            GrantCategoryRight(categorySystemName, categoryFullPath, identityName, identityType, rights);
            return true;
        }

        /// <summary>
        /// Action's target parameters.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("CategorySystemName", true) { Required = true },
            new TargetParameter("CategoryFullPath", true) { Required = false },
            new TargetParameter("IdentityName", true) { Required = true },
            new TargetParameter("IdentityType", true) { Required = true },
            new TargetParameter("Rights", true) { Required = true }
        };
    }
}
