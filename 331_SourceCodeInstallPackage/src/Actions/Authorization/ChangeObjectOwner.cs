using SourceCode.Authorization.Client;
using SourceCode.Authorization.Interfaces;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Install.Package.Targets;
using System;

namespace SourceCode.Install.Package.Actions.Authorization
{
    /// <summary>
    /// Changes the owner of an Authorization object.
    /// </summary>
    public class ChangeObjectOwner : AuthorizationBase
    {
        /// <summary>
        /// Executes this action using the given target.
        /// </summary>
        /// <param name="target">The target to execute against.</param>
        /// <returns><i>True</i> if target were executed successfully, otherwise <i>False</i>.</returns>
        public override bool ExecuteTarget(Target target)
        {
            // An unparsed ObjectId becomes Guid.Empty and is passed on. Ownership is changed to a
            // single identity only.
            Guid objectId = Guid.TryParse(target.GetValue(TargetParameters["ObjectId"], true), out Guid oId) ? oId : Guid.Empty;
            string identityName = target.GetValue(TargetParameters["IdentityName"], true);
            // An unparsed IdentityType defaults to User.
            IdentityType identityType = Enum.TryParse(target.GetValue(TargetParameters["IdentityType"], true), out IdentityType id) ? id : IdentityType.User;

            ChangeObjectOwner(objectId, identityName, identityType);
            return true;
        }

        /// <summary>
        /// Action's target parameters.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("ObjectId", true) { DesiredvalueType = DesiredValueType.Guid, Required = true },
            new TargetParameter("IdentityName", true) { Required = true },
            new TargetParameter("IdentityType", true) { Required = true }
        };
    }
}
