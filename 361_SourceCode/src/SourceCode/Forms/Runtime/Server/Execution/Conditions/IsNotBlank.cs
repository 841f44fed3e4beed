using System;
using SourceCode.Forms.Runtime;
using SourceCode.Forms.Runtime.Execution;
using SourceCode.Forms.Runtime.Server;
using SourceCode.Forms.Runtime.Server.Execution.Engines;
using SourceCode.Forms.Runtime.Server.Model;

namespace SourceCode.Forms.Runtime.Server.Execution.Conditions
{
  /// <summary>
  /// Represents a condition that is met if the source value does not evaluate to empty.
  /// </summary>
  internal class IsNotBlank : BaseCondition
  {
    /// <summary>
    /// Requires exactly one item; any other count yields false, so this is not simply the negation
    /// of IsBlank.
    /// </summary>
    internal override Boolean Evaluate()
    {
      var hasMet = false;

      if (this.Condition.Items.Count == 1)
      {
        // A whitespace-only value counts as not blank.
        hasMet = !String.IsNullOrEmpty(this.ExecutionData.EvaluateSource(this.Condition.Items[0], this.ExecutionContext));
      }

      return hasMet;
    }
  }
}
