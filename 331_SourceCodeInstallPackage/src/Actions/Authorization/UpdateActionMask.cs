using SourceCode.Install.Package.Targets;
using System;

namespace SourceCode.Install.Package.Actions.Authorization
{
    /// <summary>
    /// Updates the action mask value of an authorization action.
    /// </summary>
    public class UpdateActionMask : AuthorizationBase
    {
        /// <summary>
        /// Executes this action using the given target.
        /// </summary>
        /// <param name="target">The target to execute against.</param>
        /// <returns><i>True</i> if target were executed successfully, otherwise <i>False</i>.</returns>
        public override bool ExecuteTarget(Target target)
        {
            string actionName = target.GetValue(TargetParameters["ActionName"], true);
            string className = target.GetValue(TargetParameters["ClassName"], true);
            // Rights is parsed as hexadecimal: "1F" gives 31 and "0x10" gives 16. Input that is
            // not hex throws FormatException, and a value over 16 hex digits throws
            // OverflowException.
            long rights = Convert.ToInt64(target.GetValue(TargetParameters["Rights"], true), 16);

            UpdateActionMask(actionName, className, rights);
            return true;
        }

        /// <summary>
        /// Action's target parameters.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("ActionName", true) { Required = true },
            new TargetParameter("ClassName", true) { Required = true },
            new TargetParameter("Rights", true) { Required = true }
        };
    }
}
