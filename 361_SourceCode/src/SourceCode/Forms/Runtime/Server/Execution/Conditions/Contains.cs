/*
 * Tests whether the first item's evaluated text contains the second's, ignoring case under the
 * current culture. Any item count other than two gives false.
 */
using System;

namespace SourceCode.Forms.Runtime.Server.Execution.Conditions
{
    internal class Contains : BaseCondition
    {
        internal override bool Evaluate()
        {
            bool result = false;

            // Verify the correct number of items were supplied (2).
            if (this.Condition.Items.Count == 2)
            {
                string value1 = this.ExecutionData.EvaluateSource(this.Condition.Items[0], this.ExecutionContext);
                string value2 = this.ExecutionData.EvaluateSource(this.Condition.Items[1], this.ExecutionContext);

                // An empty second value always matches, because IndexOf returns 0 for an empty
                // search string.
                result = value1.IndexOf(value2, StringComparison.CurrentCultureIgnoreCase) > -1;
            }

            return result;
        }

        public Contains()
        {

        }
    }
}
