/*
 * Tests two evaluated items for equality using the base class's typed comparison. It switches to
 * boolean spelling matching when either item is declared Boolean, and any item count other than
 * two gives false.
 */
using SourceCode.Forms.Client.Filters;

namespace SourceCode.Forms.Runtime.Server.Execution.Conditions
{
    internal class Equals : BaseCondition
    {
        internal override bool Evaluate()
        {
            bool result = false;

            // Verify the correct number of items were supplied (2).
            if (this.Condition.Items.Count == 2)
            {
                string value1 = this.ExecutionData.EvaluateSource(this.Condition.Items[0], this.ExecutionContext);
                string value2 = this.ExecutionData.EvaluateSource(this.Condition.Items[1], this.ExecutionContext);

                var checkBooleans = false;
                // Only one side needs the Boolean type. A Boolean field compared with the literal
                // "yes" is therefore matched as a boolean, not parsed as a number or a date.
                if (this.Condition.Items[0].DataType == ExpressionType.Boolean || this.Condition.Items[1].DataType == ExpressionType.Boolean)
                {
                    checkBooleans = true;
                }

                result = this.EqualsWithType(value1, value2, checkBooleans);
            }

            return result;
        }

        public Equals()
        {

        }
    }
}
