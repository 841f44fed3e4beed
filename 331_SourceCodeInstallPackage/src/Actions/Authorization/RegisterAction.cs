/*
 * Registers an authorization action from target values: the action name and optional ID, the class
 * name and optional ID, and a hexadecimal permission mask. Everything is read and converted before
 * RegisterAction is called. A malformed mask therefore throws before anything is registered, and
 * true is returned once the registration call comes back.
 */
using SourceCode.Authorization.Client;
using SourceCode.Authorization.Interfaces;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using System;

namespace SourceCode.Install.Package.Actions.Authorization
{
    /// <summary>
    /// Registers an authorization action.
    /// </summary>
    public class RegisterAction : AuthorizationBase
    {
        /// <summary>
        /// Executes this action using the given target.
        /// </summary>
        /// <param name="target">The target to execute against.</param>
        /// <returns><i>True</i> if target were executed successfully, otherwise <i>False</i>.</returns>
        public override bool ExecuteTarget(Target target)
        {
            string actionName = target.GetValue(TargetParameters["ActionName"], true);
            // An ActionId that is absent or does not parse as a GUID becomes Guid.Empty rather
            // than failing.
            Guid actionId = Guid.TryParse(target.GetValue(TargetParameters["ActionId"], true), out Guid aId) ? aId : Guid.Empty;
            string className = target.GetValue(TargetParameters["ClassName"], true);
            // Like ActionId, ClassId is optional and falls back to Guid.Empty.
            Guid classId = Guid.TryParse(target.GetValue(TargetParameters["ClassId"], true), out Guid cId) ? cId : Guid.Empty;
            // The mask is parsed in base 16, so '1F' gives 31 and '0x10' gives 16, because the 0x
            // prefix is accepted. 'FFFFFFFFFFFFFFFF' gives -1. Text that is not hexadecimal throws
            // FormatException, and a null value yields 0.
            long mask = Convert.ToInt64(target.GetValue(TargetParameters["Mask"], true), 16);

            // The class ID is passed before the class name, the reverse of the order in which they
            // are read above.
            RegisterAction(actionName, actionId, classId, className, mask);
            return true;
        }

        /// <summary>
        /// Action's target parameters.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("ActionName", true) {DesiredvalueType = DesiredValueType.String, Required = true },
            new TargetParameter("ActionId", true) { DesiredvalueType = DesiredValueType.Guid, Required = false },
            new TargetParameter("ClassName", true) {DesiredvalueType = DesiredValueType.String, Required = true },
            new TargetParameter("ClassId", true) { DesiredvalueType = DesiredValueType.Guid, Required = false },
            new TargetParameter("Mask", true) { Required = true }
        };
    }
}
