using System;
using SourceCode.KO;
using SourceCode.Workflow.ItemReferences.Base;
using SourceCode.Workflow.Runtime.Extenders;

namespace SourceCode.Workflow.Shapes.Execution.Core
{
    /// <summary>
    /// Concrete Rule for an event's Succeeding Rule.
    /// </summary>
    public class ConditionalOutcomeEventSucceedingRule : IExtenderExecution<EventSucceedingRuleContext>
    {
        /// <summary>
        /// Executes the concrete Rule.
        /// </summary>
        /// <param name="context">Rule's context to set any needed using resolved values.</param>
        /// <param name="resolver">The data provider to resolve any design time rule parameters.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void Run(EventSucceedingRuleContext context, IResolverContext resolver)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (resolver == null)
            {
                throw new ArgumentNullException("resolver");
            }

            // For a single-instance activity the event decides succeeding from its outcomes;
            // otherwise it always succeeds.
            if (context.EventInstance.ActivityInstanceDestination.ActivityInstance.SingleInstance)
            {
                // With no defined outcomes it succeeds; otherwise any resolved outcome, even an
                // empty string, makes it succeed.
                context.SucceedingRule = context.EventInstance.ActivityInstanceDestination.Activity.Outcomes.Count == 0;
                var outcomes = resolver.ResolveValue<string[]>("Outcomes");
                foreach (var outcome in outcomes)
                {
                    context.SucceedingRule = true;
                    context.EventInstance.ActivityInstanceDestination.ActivityInstance.SetOutcomeResult(outcome, true);
                }
            }
            else
            {
                context.SucceedingRule = true;
            }
        }
    }
}
