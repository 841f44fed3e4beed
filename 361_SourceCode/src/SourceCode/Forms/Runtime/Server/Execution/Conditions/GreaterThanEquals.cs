using System;
using SourceCode.Forms.Runtime;
using SourceCode.Forms.Runtime.Execution;
using SourceCode.Forms.Runtime.Server;
using SourceCode.Forms.Runtime.Server.Execution.Engines;
using SourceCode.Forms.Runtime.Server.Model;

namespace SourceCode.Forms.Runtime.Server.Execution.Conditions
{
  /// <summary>
  /// Represents a condition that is met if the source values evaluate to the first value being greater than or equal to the second value.
  /// </summary>
  internal class GreaterThanEquals : BaseCondition
  {
    /// <summary>
    /// Met only with exactly two items whose typed comparison succeeds; any other count or an
    /// uncomparable pair gives false.
    /// </summary>
    internal override Boolean Evaluate()
    {
      var hasMet = false;

      if (this.Condition.Items.Count == 2)
      {
        var expectedValue = this.ExecutionData.EvaluateSource(this.Condition.Items[0], this.ExecutionContext);
        var actualValue = this.ExecutionData.EvaluateSource(this.Condition.Items[1], this.ExecutionContext);

        var result = this.CompareWithType(expectedValue, actualValue);
        if (result != null)
        {
          // A null comparison result means the values could not be compared as their type, so
          // hasMet stays false.
          hasMet = result >= 0;
        }
      }

      return hasMet;
    }
  }
}
