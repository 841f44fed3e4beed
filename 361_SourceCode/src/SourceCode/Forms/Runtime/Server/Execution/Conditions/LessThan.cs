using System;
using SourceCode.Forms.Runtime.Server.Model;
using SourceCode.Forms.Runtime.Server.Execution.Engines;
using SourceCode.Forms.Runtime.Execution;
using SourceCode.Forms.Runtime;
using SourceCode.Forms.Runtime.Server;

namespace SourceCode.Forms.Runtime.Server.Execution.Conditions
{
  /// <summary>
  /// Represents a condition that is met if the source values evaluate to the first value being less than the second value.
  /// </summary>
  internal class LessThan : BaseCondition
  {
    /// <summary>
    /// Item 0 is compared against item 1, so the result is met when item 0 sorts before item 1 as
    /// its type.
    /// </summary>
    internal override Boolean Evaluate()
    {
      var hasMet = false;

      if (this.Condition.Items.Count == 2)
      {
        var expectedValue = this.ExecutionData.EvaluateSource(this.Condition.Items[0], this.ExecutionContext);
        var actualValue = this.ExecutionData.EvaluateSource(this.Condition.Items[1], this.ExecutionContext);
        var result = this.CompareWithType(expectedValue, actualValue);
        // A null result means the values could not be compared, and the condition stays unmet.
        if (result != null)
        {
          hasMet = result < 0;
        }
      }

      return hasMet;
    }
  }
}
