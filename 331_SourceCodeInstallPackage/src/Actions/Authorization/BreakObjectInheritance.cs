using Parameter = SourceCode.Install.Package.Actions.TargetParameter;
using SourceCode.Install.Package.Targets;
using System;

namespace SourceCode.Install.Package.Actions.Authorization
{
    /// <summary>
    /// Breaks the inheritance of rights on an Authorization Object.
    /// </summary>
    public class BreakObjectInheritance : AuthorizationBase
    {
        /// <summary>
        /// Executes this action using the given target.
        /// </summary>
        /// <param name="target">The target to execute against.</param>
        /// <returns><i>True</i> if target were executed successfully, otherwise <i>False</i>.</returns>
        public override bool ExecuteTarget(Targets.Target target)
        {
            // A value that cannot be parsed becomes Guid.Empty rather than raising an error here,
            // even though ObjectId is required.
            Guid objectId = Guid.TryParse(target.GetValue(TargetParameters["ObjectId"], true), out Guid oId) ? oId : Guid.Empty;

            // Inherited rights are always copied onto the object when inheritance is broken. There
            // is no parameter to choose another option.
            BreakObjectInheritance(objectId, SourceCode.Authorization.Interfaces.InheritanceRightOption.Copy);
            return true;
        }

        /// <summary>
        /// Action's target parameters.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new Parameter("ObjectId", true) { DesiredvalueType = DesiredValueType.Guid, Required = true }
        };
    }
}
