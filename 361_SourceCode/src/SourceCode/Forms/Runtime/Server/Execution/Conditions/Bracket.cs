/*
 * Evaluates a parenthesised group. Only the first child condition is resolved, initialised with
 * this condition's data and context, and evaluated. Further children are ignored, and a missing or
 * unresolvable child gives false.
 */
using System.Linq;

namespace SourceCode.Forms.Runtime.Server.Execution.Conditions
{
    internal class Bracket : BaseCondition
    {
        internal override bool Evaluate()
        {
            var result = false;

            // Brackets should have exactly one child condition.
            var childCondition = this.Condition.Conditions.FirstOrDefault();
            if (childCondition != null)
            {
                // Resolve the child condition.
                var conditionDefinition = this.ConditionResolver.Resolve(childCondition);

                // Evaluate the child condition.
                if (conditionDefinition != null)
                {
                    conditionDefinition.Initialize(childCondition, this.ExecutionData, this.ExecutionContext);
                    // The child's result passes through unchanged; the group only affects how a
                    // parent condition combines it.
                    result = conditionDefinition.Evaluate();
                }
            }

            return result;
        }

        public Bracket()
        {

        }
    }
}
