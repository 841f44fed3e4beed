/*
 * Evaluates a logical OR over child conditions by resolving, initializing and evaluating each one
 * in turn, stopping at the first that is met.
 */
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
  /// Represents a logical OR condition where at least 1 condition needs to evaluate to true.
  /// </summary>
  internal class Or : BaseCondition
  {
    internal override Boolean Evaluate()
    {
      var hasMet = false;

      // With no children, or none that resolve, the result is false.
      foreach (var childCondition in this.Condition.Conditions)
      {
        // Children that ConditionResolver cannot resolve are skipped and do not affect the result.
        var conditionEvaluator = ConditionResolver.Resolve(childCondition);
        if (conditionEvaluator != null)
        {
          // Each child is evaluated against this condition's data and execution context.
          conditionEvaluator.Initialize(childCondition, this.ExecutionData, this.ExecutionContext);
          hasMet = conditionEvaluator.Evaluate();
          if (hasMet)
          {
            break;
          }
        }
      }

      return hasMet;
    }
  }
}
