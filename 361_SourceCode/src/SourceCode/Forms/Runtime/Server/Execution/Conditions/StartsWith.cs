using System;
using SourceCode.Forms.Runtime.Server.Model;
using SourceCode.Forms.Runtime.Server.Execution.Engines;
using SourceCode.Forms.Runtime.Execution;
using SourceCode.Forms.Runtime;
using SourceCode.Forms.Runtime.Server;

namespace SourceCode.Forms.Runtime.Server.Execution.Conditions
{
  /// <summary>
  /// Represents a condition that is met if the expected source value is empty or the actual source value starts with the expected value.
  /// </summary>
  internal class StartsWith : BaseCondition
  {
    /// <summary>
    /// Item 0 is the value being tested and item 1 the prefix, the reverse of the comparison
    /// conditions.
    /// </summary>
    internal override Boolean Evaluate()
    {
      var hasMet = false;

      if (this.Condition.Items.Count == 2)
      {
        var actualValue = this.ExecutionData.EvaluateSource(this.Condition.Items[0], this.ExecutionContext);
        var expectedValue = this.ExecutionData.EvaluateSource(this.Condition.Items[1], this.ExecutionContext);
        // The match ignores case under the current culture. An empty prefix always matches.
        hasMet = actualValue.StartsWith(expectedValue, StringComparison.CurrentCultureIgnoreCase);
      }

      return hasMet;
    }
  }
}
