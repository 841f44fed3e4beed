using SourceCode.Authorization.Client;
using SourceCode.Authorization.Interfaces;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Install.Package.Targets;
using System;

namespace SourceCode.Install.Package.Actions.Authorization
{
    /// <summary>
    /// Grants rights to an Authorization object.
    /// </summary>
    public class GrantObjectRights : AuthorizationBase
    {
        /// <summary>
        /// Executes this action using the given target.
        /// </summary>
        /// <param name="target">The target to execute against.</param>
        /// <returns><i>True</i> if target were executed successfully, otherwise <i>False</i>.</returns>
        public override bool ExecuteTarget(Target target)
        {
            Guid objectId = Guid.TryParse(target.GetValue(TargetParameters["ObjectId"], true), out Guid oId) ? oId : Guid.Empty;
            string identityName = target.GetValue(TargetParameters["IdentityName"], true);
            IdentityType identityType = Enum.TryParse(target.GetValue(TargetParameters["IdentityType"], true), out IdentityType id) ? id : IdentityType.User;
            string rights = target.GetValue(TargetParameters["Rights"], true);

            //Facilitate more than one identity specified at once
            string[] identities = identityName.Split(',');
            // "a,,b" yields an empty entry, which is skipped. Entries are not trimmed, so "a, b"
            // passes " b" with its leading space.
            foreach (string identity in identities)
            {
                if (string.IsNullOrEmpty(identity))
                {
                    continue;
                }

                // Each identity gets its own grant. A failure part-way leaves the earlier grants
                // in place and throws out of the loop.
                GrantObjectRight(objectId, identity, identityType, rights);
            }

            return true;
        }

        /// <summary>
        /// Action's target parameters.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("ObjectId", true) { DesiredvalueType = DesiredValueType.Guid, Required = true },
            new TargetParameter("IdentityName", true) { Required = true },
            new TargetParameter("IdentityType", true) { Required = true },
            new TargetParameter("Rights", true) { DefaultValue = "View", Required = true }
        };
    }
}
