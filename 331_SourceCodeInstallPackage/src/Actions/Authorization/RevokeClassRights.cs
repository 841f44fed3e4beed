/*
 * Revokes rights on an authorization class from an identity. It reads a class ID and name, an
 * identity, and a hexadecimal rights mask from the target and calls RevokeClassRights. All
 * conversions happen before the call, so a bad mask throws before any revocation is attempted. The
 * action returns true once the call returns.
 */
using SourceCode.Authorization.Client;
using SourceCode.Authorization.Interfaces;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Install.Package.Targets;
using System;
using System.Security.Principal;

namespace SourceCode.Install.Package.Actions.Authorization
{
    /// <summary>
    /// Revokes rights on an Authorization class.
    /// </summary>
    public class RevokeClassRights : AuthorizationBase
    {
        /// <summary>
        /// Executes this action using the given target.
        /// </summary>
        /// <param name="target">The target to execute against.</param>
        /// <returns><i>True</i> if target were executed successfully, otherwise <i>False</i>.</returns>
        public override bool ExecuteTarget(Target target)
        {
            string className = target.GetValue(TargetParameters["ClassName"], true);
            // ClassId is optional; an absent or malformed value is passed on as Guid.Empty
            // together with the required ClassName.
            Guid classId = Guid.TryParse(target.GetValue(TargetParameters["ClassId"], true), out Guid cid) ? cid : Guid.Empty;
            string identityName = target.GetValue(TargetParameters["IdentityName"], true);
            // An unparsable identity type falls back to User, so a misspelt Group would target a
            // user of the same name.
            IdentityType identityType = Enum.TryParse(target.GetValue(TargetParameters["IdentityType"], true), out IdentityType id) ? id : IdentityType.User;
            // Rights are a base-16 number, unlike the string rights used when granting: '3' gives
            // 3 and '0x100' gives 256. Text that is not hexadecimal throws FormatException, and a
            // null value yields 0.
            long rights = Convert.ToInt64(target.GetValue(TargetParameters["Rights"], true), 16);

            RevokeClassRights(classId, className, identityName, identityType, rights);
            // True is returned whenever the revocation call returns; errors reach the caller only
            // as exceptions.
            return true;
        }

        /// <summary>
        /// Action's target parameters.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("ClassId", true) { DesiredvalueType = DesiredValueType.Guid, Required = false },
            new TargetParameter("ClassName", true) { Required = true },
            new TargetParameter("IdentityName", true) { Required = true },
            new TargetParameter("IdentityType", true) { Required = true },
            new TargetParameter("Rights", true) { Required = true }
        };
    }
}
