using System;
using SourceCode.Forms.Runtime.Server.Model;
using SourceCode.Forms.Client.Filters;
using SourceCode.Forms.Runtime.Server.Execution.Engines;
using SourceCode.Forms.Runtime.Execution;
using SourceCode.Forms.Runtime;
using SourceCode.Forms.Runtime.Server;

namespace SourceCode.Forms.Runtime.Server.Execution.Conditions
{
  /// <summary>
  /// Represents a condition that is met if the source values are different.
  /// </summary>
  internal class NotEquals : BaseCondition
  {
    /// <summary>
    /// With a wrong item count this returns false, so a malformed condition never counts as
    /// "different".
    /// </summary>
    internal override Boolean Evaluate()
    {
      Boolean hasMet = false;

      if (this.Condition.Items.Count == 2)
      {
        var expectedValue = this.ExecutionData.EvaluateSource(this.Condition.Items[0], this.ExecutionContext);
        var actualValue = this.ExecutionData.EvaluateSource(this.Condition.Items[1], this.ExecutionContext);
        var isExpression = false;

        // The current Grid controller on the Repeater guid screen sets the DataType to Expression when sending the condition.
        // However it sometimes the string as it's value, and the comparison fails.
        if (this.Condition.Items[0].DataType == ExpressionType.Expression || this.Condition.Items[1].DataType == ExpressionType.Expression)
        {
          isExpression = true;
        }
          
        // The expression flag is passed on so the equality check can treat either operand as an
        // expression.
        hasMet = !this.EqualsWithType(expectedValue, actualValue, isExpression);

      }

      return hasMet;
    }
  }
}
