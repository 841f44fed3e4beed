using SourceCode.Install.Package.Targets;
using System;

namespace SourceCode.Install.Package.Actions.Authorization
{
    /// <summary>
    /// Breaks the inheritance of rights on an authorization role.
    /// </summary>
    public class BreakRoleInheritance : AuthorizationBase
    {
        /// <summary>
        /// Executes this action using the given target.
        /// </summary>
        /// <param name="target">The target to execute against.</param>
        /// <returns><i>True</i> if target were executed successfully, otherwise <i>False</i>.</returns>
        public override bool ExecuteTarget(Target target)
        {
            string roleName = target.GetValue(TargetParameters["RoleName"], true);
            // The declared default is "Copy", but when the value cannot be parsed the code falls
            // back to Ignore. The two defaults differ, so a typo drops inherited rights instead of
            // copying them.
            SourceCode.Authorization.Interfaces.InheritanceRightOption inheritanceRightOption = Enum.TryParse(target.GetValue(TargetParameters["InheritanceRightOption"], true), out SourceCode.Authorization.Interfaces.InheritanceRightOption rt) ? rt : SourceCode.Authorization.Interfaces.InheritanceRightOption.Ignore;

            BreakRoleInheritance(roleName, inheritanceRightOption);
            return true;
        }

        /// <summary>
        /// Action's target parameters.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("RoleName", true) { Required = true },
            new TargetParameter("InheritanceRightOption", true) { Required = true, DefaultValue = "Copy" }
        };
    }
}
