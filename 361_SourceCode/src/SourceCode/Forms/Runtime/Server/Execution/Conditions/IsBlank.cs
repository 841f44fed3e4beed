using System;
using SourceCode.Forms.Runtime;
using SourceCode.Forms.Runtime.Execution;
using SourceCode.Forms.Runtime.Server;
using SourceCode.Forms.Runtime.Server.Execution.Engines;
using SourceCode.Forms.Runtime.Server.Model;

namespace SourceCode.Forms.Runtime.Server.Execution.Conditions
{
  /// <summary>
  /// Represents a condition that is met if the source value evaluates to empty.
  /// </summary>
  internal class IsBlank : BaseCondition
  {
    /// <summary>
    /// Met only when exactly one item is present; with none or several items the condition is false
    /// rather than true.
    /// </summary>
    internal override Boolean Evaluate()
    {
      var hasMet = false;

      if (this.Condition.Items.Count == 1)
      {
        // Both null and an empty string count as blank; whitespace does not.
        hasMet = String.IsNullOrEmpty(this.ExecutionData.EvaluateSource(this.Condition.Items[0], this.ExecutionContext));
      }

      return hasMet;
    }
  }
}
