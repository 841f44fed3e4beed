using SourceCode.Install.Package.Targets;
using System;

namespace SourceCode.Install.Package.Actions.Authorization
{
    /// <summary>
    /// Breaks the inheritance of rights on a category object.
    /// </summary>
    public class BreakCategoryObjectInheritance : AuthorizationBase
    {
        /// <summary>
        /// Executes this action using the given target.
        /// </summary>
        /// <param name="target">The target to execute against.</param>
        /// <returns><i>True</i> if target were executed successfully, otherwise <i>False</i>.</returns>
        public override bool ExecuteTarget(Target target)
        {
            string categorySystemName = target.GetValue(TargetParameters["CategorySystemName"], true);
            string categoryFullPath = target.GetValue(TargetParameters["CategoryFullPath"], true);

            // Inherited rights are always copied when the category object's inheritance is broken.
            BreakCategoryObjectInheritance(categorySystemName, categoryFullPath, SourceCode.Authorization.Interfaces.InheritanceRightOption.Copy);
            return true;
        }

        /// <summary>
        /// Action's target parameters.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("CategorySystemName", true) { Required = true },
            new TargetParameter("CategoryFullPath", true) { Required = true }
        };
    }
}
