/*
 * Gathers a parent object ID, a class ID and name, inherit and propagate flags, and an identity
 * from the target, and passes them to RegisterServiceTypeObjects. The action returns that method's
 * result, so a false from it is reported as failure. ParentObjectId and ClassId both default to
 * the same GUID, and ClassName defaults to 'ServiceType'. Both flags default to true, and the
 * identity name and type must be supplied. Values that fail to parse fall back rather than throw:
 * GUIDs become Guid.Empty, flags become true, and the identity type becomes User.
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
    /// Registers Authorization objects for service types.
    /// </summary>
    public class RegisterObjectsForServiceTypes : AuthorizationBase
    {
        /// <summary>
        /// Executes this action using the given target.
        /// </summary>
        /// <param name="target">The target to execute against.</param>
        /// <returns><i>True</i> if target were executed successfully, otherwise <i>False</i>.</returns>
        public override bool ExecuteTarget(Target target)
        {
            // The parent object ID comes first in the call below; a malformed value becomes
            // Guid.Empty rather than the declared default.
            Guid parentObjectId = Guid.TryParse(target.GetValue(TargetParameters["ParentObjectId"], true), out Guid pId) ? pId : Guid.Empty;
            // With no value supplied, this takes the same default GUID as ParentObjectId, so the
            // two IDs are equal unless one is overridden.
            Guid classId = Guid.TryParse(target.GetValue(TargetParameters["ClassId"], true), out Guid cId) ? cId : Guid.Empty;
            string className = target.GetValue(TargetParameters["ClassName"], true);
            // Only the text 'false', in any letter case, turns inherit off; anything else keeps it
            // on. Propagate on the next line behaves the same way.
            bool inherit = bool.TryParse(target.GetValue(TargetParameters["Inherit"], true), out bool inh) ? inh : true;
            bool propagate = bool.TryParse(target.GetValue(TargetParameters["Propagate"], true), out bool prop) ? prop : true;
            string identityName = target.GetValue(TargetParameters["IdentityName"], true);
            // Enum.TryParse is case-sensitive here, so 'group' in lower case fails and the
            // identity is treated as a User.
            IdentityType identityType = Enum.TryParse(target.GetValue(TargetParameters["IdentityType"], true), out IdentityType id) ? id : IdentityType.User;

            // The result is passed through unchanged, so this action fails exactly when the
            // registration method returns false.
            return RegisterServiceTypeObjects(parentObjectId, classId, className, inherit, propagate, identityName, identityType);
        }

        /// <summary>
        /// Action's target parameters.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("ParentObjectId", true) { DesiredvalueType = DesiredValueType.Guid, Required = false, DefaultValue = new Guid("0DCB88A5-B061-4C05-9522-A0F01A851129") },
            new TargetParameter("ClassId", true) { DesiredvalueType = DesiredValueType.Guid, Required = false, DefaultValue = new Guid("0DCB88A5-B061-4C05-9522-A0F01A851129") },
            new TargetParameter("ClassName", true) { DesiredvalueType = DesiredValueType.String, Required = false, DefaultValue = "ServiceType" },
            new TargetParameter("Inherit", true) { Required = false, DefaultValue = true },
            new TargetParameter("Propagate", true) { Required = false, DefaultValue = true },
            new TargetParameter("IdentityName", true) { Required = true },
            new TargetParameter("IdentityType", true) { Required = true }
        };
    }
}
