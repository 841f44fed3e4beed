using SourceCode.Authorization.Client;
using SourceCode.Authorization.Interfaces;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Install.Package.Targets;
using System;

namespace SourceCode.Install.Package.Actions.Authorization
{
    /// <summary>
    /// Grants specific right to all objects of a certain class from which are inheritance is broken.
    /// </summary>
    public class GrantObjectsRightsOnClassTypeWhereInheritanceBroken : AuthorizationBase
    {
        /// <summary>
        /// Executes this action using the given target.
        /// </summary>
        /// <param name="target">The target to execute against.</param>
        /// <returns><i>True</i> if target were executed successfully, otherwise <i>False</i>.</returns>
        public override bool ExecuteTarget(Target target)
        {
            // The target parameter is ClassId and is parsed as a class id, even though the out
            // variable is named oId.
            Guid classId = Guid.TryParse(target.GetValue(TargetParameters["ClassId"], true), out Guid oId) ? oId : Guid.Empty;
            string identityName = target.GetValue(TargetParameters["IdentityName"], true);
            IdentityType identityType = Enum.TryParse(target.GetValue(TargetParameters["IdentityType"], true), out IdentityType id) ? id : IdentityType.User;
            // The same rights string is applied to every object of the class whose inheritance is
            // broken. Objects that still inherit are left to their parent.
            string rights = target.GetValue(TargetParameters["Rights"], true);

            GrantObjectsRightOnClassTypeWhereInheritanceBroken(classId, identityName, identityType, rights);
            return true;
        }

        /// <summary>
        /// Action's target parameters.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("ClassId", true) { DesiredvalueType = DesiredValueType.Guid, Required = true },
            new TargetParameter("IdentityName", true) { Required = true },
            new TargetParameter("IdentityType", true) { Required = true },
            new TargetParameter("Rights", true) { DefaultValue = "View", Required = true }
        };
    }
}
