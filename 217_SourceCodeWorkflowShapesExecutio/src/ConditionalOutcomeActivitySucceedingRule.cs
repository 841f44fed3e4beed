using System;
using SourceCode.KO;
using SourceCode.Workflow.ItemReferences.Base;
using SourceCode.Workflow.Runtime.Extenders;

namespace SourceCode.Workflow.Shapes.Execution.Core
{
    /// <summary>
    /// Concrete Rule for an Activity's Succeeding Rule.
    /// </summary>
    public class ConditionalOutcomeActivitySucceedingRule : IExtenderExecution<SucceedingRuleContext>
    {
        /// <summary>
        /// Executes the concrete Rule.
        /// </summary>
        /// <param name="context">Rule's context to set any needed using resolved values.</param>
        /// <param name="resolver">The data provider to resolve any design time rule parameters.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void Run(SucceedingRuleContext context, IResolverContext resolver)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (resolver == null)
            {
                throw new ArgumentNullException("resolver");
            }

            // Reversed from the event rule: outcomes are applied only when the activity is not
            // single-instance, and a single instance always succeeds.
            if (!context.ActivityInstance.SingleInstance)
            {
                // It succeeds when there are no defined outcomes, or when at least one outcome is
                // resolved; each resolved outcome is set as it goes.
                context.SucceedingRule = context.ActivityInstance.Activity.Outcomes.Count == 0;
                var outcomes = resolver.ResolveValue<string[]>("Outcomes");
                foreach (var outcome in outcomes)
                {
                    context.SucceedingRule = true;
                    context.ActivityInstance.SetOutcomeResult(outcome, true);
                }
            }
            else
            {
                context.SucceedingRule = true;
            }
        }
    }
}
