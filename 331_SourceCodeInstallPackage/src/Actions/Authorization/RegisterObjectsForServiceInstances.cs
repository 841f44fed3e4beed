/*
 * Collects a class ID and name, inherit and propagate flags, and an identity from the target, and
 * passes them to RegisterServiceInstanceObjects. Unlike most actions here, it returns that
 * method's result directly, so a false from it is reported as failure. ClassId and ClassName
 * default to a fixed GUID and 'ServiceInstance', both flags default to true, and only the identity
 * name and type are required.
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
    /// Registers Authorization objects for service instances.
    /// </summary>
    public class RegisterObjectsForServiceInstances : AuthorizationBase
    {
        /// <summary>
        /// Executes this action using the given target.
        /// </summary>
        /// <param name="target">The target to execute against.</param>
        /// <returns><i>True</i> if target were executed successfully, otherwise <i>False</i>.</returns>
        public override bool ExecuteTarget(Target target)
        {
            // When the parameter is absent its declared default GUID applies. Only text that fails
            // to parse becomes Guid.Empty.
            Guid classId = Guid.TryParse(target.GetValue(TargetParameters["ClassId"], true), out Guid cId) ? cId : Guid.Empty;
            string className = target.GetValue(TargetParameters["ClassName"], true);
            // Any text other than true or false, ignoring letter case, leaves inherit on. The same
            // holds for propagate on the next line.
            bool inherit = bool.TryParse(target.GetValue(TargetParameters["Inherit"], true), out bool inh) ? inh : true;
            bool propagate = bool.TryParse(target.GetValue(TargetParameters["Propagate"], true), out bool prop) ? prop : true;
            string identityName = target.GetValue(TargetParameters["IdentityName"], true);
            // An identity type that is not a valid IdentityType name or number falls back to User.
            IdentityType identityType = Enum.TryParse(target.GetValue(TargetParameters["IdentityType"], true), out IdentityType id) ? id : IdentityType.User;

            // The boolean comes from the called method, so a false here marks the action as failed
            // without any exception.
            return RegisterServiceInstanceObjects(classId, className, inherit, propagate, identityName, identityType);
        }

        /// <summary>
        /// Action's target parameters.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("ClassId", true) { DesiredvalueType = DesiredValueType.Guid, Required = false, DefaultValue = new Guid("80F9DCDD-C073-4282-AD3D-E3ABC4AFEA40") },
            new TargetParameter("ClassName", true) { DesiredvalueType = DesiredValueType.String, Required = false, DefaultValue = "ServiceInstance" },
            new TargetParameter("Inherit", true) { Required = false, DefaultValue = true },
            new TargetParameter("Propagate", true) { Required = false, DefaultValue = true },
            new TargetParameter("IdentityName", true) { Required = true },
            new TargetParameter("IdentityType", true) { Required = true }
        };
    }
}
