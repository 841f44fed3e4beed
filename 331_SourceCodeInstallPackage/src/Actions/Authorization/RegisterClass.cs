/*
 * Registers an authorization class under an optional parent. It reads the class and parent IDs and
 * names plus two flags, inherit and propagate, and passes them all to RegisterClass. GUID values
 * that do not parse become Guid.Empty. Flag values that do not parse become true. The action
 * reports true whenever RegisterClass returns without throwing.
 */
using SourceCode.Authorization.Client;
using SourceCode.Authorization.Interfaces;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using System;

namespace SourceCode.Install.Package.Actions.Authorization
{
    /// <summary>
    /// Registers an authorization class.
    /// </summary>
    public class RegisterClass : AuthorizationBase
    {
        /// <summary>
        /// Executes this action using the given target.
        /// </summary>
        /// <param name="target">The target to execute against.</param>
        /// <returns><i>True</i> if target were executed successfully, otherwise <i>False</i>.</returns>
        public override bool ExecuteTarget(Target target)
        {
            string className = target.GetValue(TargetParameters["ClassName"], true);
            // ClassId is marked required, but a value that does not parse as a GUID still becomes
            // Guid.Empty here rather than stopping.
            Guid classId = Guid.TryParse(target.GetValue(TargetParameters["ClassId"], true), out Guid cId) ? cId : Guid.Empty;
            string parentClassName = target.GetValue(TargetParameters["ParentClassName"], true);
            // The parent ID and name are both optional. When no parent is given, Guid.Empty is
            // passed with whatever name GetValue returns.
            Guid parentClassId = Guid.TryParse(target.GetValue(TargetParameters["ParentClassId"], true), out Guid pId) ? pId : Guid.Empty;
            // bool.TryParse accepts only 'true' or 'false', in any letter case and with
            // surrounding whitespace. Anything else, such as 'yes' or '1', falls back to true.
            // Inheritance is therefore off only when the text is literally false.
            bool inherit = bool.TryParse(target.GetValue(TargetParameters["Inherit"], true), out bool inh) ? inh : true;
            // Propagate follows the same parsing rule, so it defaults to true as well.
            bool propagate = bool.TryParse(target.GetValue(TargetParameters["Propagate"], true), out bool prop) ? prop : true;

            // Arguments go in name, ID order for both the class and the parent, followed by the
            // two flags.
            RegisterClass(className, classId, parentClassName, parentClassId, inherit, propagate);
            return true;
        }

        /// <summary>
        /// Action's target parameters.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("ClassId", true) {  DesiredvalueType = DesiredValueType.Guid, Required = true },
            new TargetParameter("ClassName", true) {DesiredvalueType = DesiredValueType.String, Required = true },
            new TargetParameter("ParentClassId", true) {  DesiredvalueType = DesiredValueType.Guid, Required = false },
            new TargetParameter("ParentClassName", true) {DesiredvalueType = DesiredValueType.String, Required = false },
            new TargetParameter("Inherit", true) { Required = false, DefaultValue = true },
            new TargetParameter("Propagate", true) { Required = false, DefaultValue = true }
        };
    }
}
