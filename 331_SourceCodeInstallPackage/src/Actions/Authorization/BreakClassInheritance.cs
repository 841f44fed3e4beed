using SourceCode.Install.Package.Targets;
using System;

namespace SourceCode.Install.Package.Actions.Authorization
{
    /// <summary>
    /// Breaks the inheritance of rights on an authorization class.
    /// </summary>
    public class BreakClassInheritance : AuthorizationBase
    {
        /// <summary>
        /// Executes this action using the given target.
        /// </summary>
        /// <param name="target">The target to execute against.</param>
        /// <returns><i>True</i> if target were executed successfully, otherwise <i>False</i>.</returns>
        public override bool ExecuteTarget(Target target)
        {
            // A ClassId that is missing or not a Guid becomes Guid.Empty. It is used only when
            // ClassName is empty.
            Guid classId = Guid.TryParse(target.GetValue(TargetParameters["ClassId"], true), out Guid cId) ? cId : Guid.Empty;
            string className = target.GetValue(TargetParameters["ClassName"], true);

            // The name wins over the id. When both are given, the id is ignored even if it refers
            // to another class.
            if (string.IsNullOrEmpty(className))
            {
                // If neither parameter is supplied, Guid.Empty reaches the helper, because both
                // parameters are optional.
                BreakClassInheritance(classId);
            }
            else
            {
                BreakClassInheritance(className);
            }

            return true;
        }

        /// <summary>
        /// Action's target parameters.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("ClassId", true) { DesiredvalueType = DesiredValueType.Guid, Required = false },
            new TargetParameter("ClassName", true) { DesiredvalueType = DesiredValueType.String, Required = false }
        };
    }
}
