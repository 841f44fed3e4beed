/*
 * Tests whether the first evaluated item is greater than the second using the base class's typed
 * comparison, so numbers and dates compare by value. Any item count other than two gives false.
 */
namespace SourceCode.Forms.Runtime.Server.Execution.Conditions
{
    internal class GreaterThan : BaseCondition
    {
        internal override bool Evaluate()
        {
            bool result = false;

            // Verify the correct number of items were supplied (2).
            if (this.Condition.Items.Count == 2)
            {
                string value1 = this.ExecutionData.EvaluateSource(this.Condition.Items[0], this.ExecutionContext);
                string value2 = this.ExecutionData.EvaluateSource(this.Condition.Items[1], this.ExecutionContext);

                int? compareResult = this.CompareWithType(value1, value2);
                // A null comparison result, from operands of different kinds, lifts to false; for
                // example, "12" against "abc" is false.
                result = (compareResult > 0);
            }

            return result;
        }

        public GreaterThan()
        {

        }
    }
}
