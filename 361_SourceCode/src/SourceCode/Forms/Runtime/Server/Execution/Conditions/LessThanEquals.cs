using System;
using SourceCode.Forms.Runtime.Server.Model;
using SourceCode.Forms.Runtime.Server.Execution.Engines;
using SourceCode.Forms.Runtime.Execution;
using SourceCode.Forms.Runtime;
using SourceCode.Forms.Runtime.Server;

namespace SourceCode.Forms.Runtime.Server.Execution.Conditions
{
  /// <summary>
  /// Represents a condition that is met if the source values evaluate to the first value being less than or equal to the second value.
  /// </summary>
  internal class LessThanEquals : BaseCondition
  {
    /// <summary>
    /// Met when item 0 sorts before or equal to item 1. Wrong item counts or an uncomparable pair
    /// give false.
    /// </summary>
    internal override Boolean Evaluate()
    {
      Boolean hasMet = false;

      if (this.Condition.Items.Count == 2)
      {
        var expectedValue = this.ExecutionData.EvaluateSource(this.Condition.Items[0], this.ExecutionContext);
        var actualValue = this.ExecutionData.EvaluateSource(this.Condition.Items[1], this.ExecutionContext);
        var result = this.CompareWithType(expectedValue, actualValue);

        // Null means the typed comparison could not be made, which leaves hasMet false.
        if (result != null)
        {
          hasMet = result <= 0;
        }


      }

      return hasMet;
    }
  }
}
