/*
 * Evaluates each parameter's sources and writes the value to its target in order, so a later
 * parameter for the same target overwrites an earlier one; it always returns Success.
 */
using SourceCode.Forms.Runtime.Server.Execution.Results;
using SourceCode.Forms.Runtime.Server.Model;
using Results = SourceCode.Forms.Runtime.Server.Execution.Results;

namespace SourceCode.Forms.Runtime.Server.Execution.Actions
{
    internal class Transfer : BaseAction
    {
        internal override BaseResult Execute()
        {
            foreach (MappingModel parameter in Action.Parameters)
            {
                var value = ExecutionData.EvaluateSources(parameter.Sources, ExecutionContext);
                ExecutionData.UpdateTarget(parameter.Target, value);
            }

            return new Results.Success();
        }
    }
}
