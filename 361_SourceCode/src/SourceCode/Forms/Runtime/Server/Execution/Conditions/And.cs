/*
 * Evaluates a logical AND over the child conditions. Each child is resolved to an evaluator,
 * initialised with this condition's execution data and context, and evaluated in order until one
 * returns false.
 */
using SourceCode.Forms.Runtime.Server.Model;

namespace SourceCode.Forms.Runtime.Server.Execution.Conditions
{
    internal class And : BaseCondition
    {
        internal override bool Evaluate()
        {
            // Starts false, so an empty child list, or one where no child resolves, yields false
            // rather than true.
            var result = false;
            foreach (var childCondition in this.Condition.Conditions)
            {
                var conditionDefinition = this.ConditionResolver.Resolve(childCondition);

                // A child the resolver cannot map is skipped and leaves the running result
                // unchanged.
                if (conditionDefinition != null)
                {
                    conditionDefinition.Initialize(childCondition, this.ExecutionData, this.ExecutionContext);
                    result = conditionDefinition.Evaluate();
                    if (result == false)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        public And()
        {

        }

    }
}
