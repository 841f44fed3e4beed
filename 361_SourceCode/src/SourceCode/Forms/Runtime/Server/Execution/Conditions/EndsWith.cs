/*
 * Tests whether the first item's evaluated text ends with the second's, ignoring case under the
 * current culture. Any item count other than two gives false.
 */
using System;

namespace SourceCode.Forms.Runtime.Server.Execution.Conditions
{
    internal class EndsWith : BaseCondition
    {
        internal override bool Evaluate()
        {
            bool result = false;

            // Verify the correct number of items were supplied (2).
            if (this.Condition.Items.Count == 2)
            {
                string value1 = this.ExecutionData.EvaluateSource(this.Condition.Items[0], this.ExecutionContext);
                string value2 = this.ExecutionData.EvaluateSource(this.Condition.Items[1], this.ExecutionContext);

                // For example, "Report.PDF" ends with ".pdf" under this comparison, and an empty
                // second value always returns true.
                result = value1.EndsWith(value2, StringComparison.CurrentCultureIgnoreCase);
            }

            return result;
        }

        public EndsWith()
        {

        }
    }
}
