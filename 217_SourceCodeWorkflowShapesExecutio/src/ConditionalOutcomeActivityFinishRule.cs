using System;
using SourceCode.KO;
using SourceCode.Workflow.ItemReferences.Base;
using SourceCode.Workflow.Runtime.Extenders;

namespace SourceCode.Workflow.Shapes.Execution.Core
{
    /// <summary>
    /// Concrete Rule for an Activity's Finish Rule.
    /// </summary>
    public class ConditionalOutcomeActivityFinishRule : IExtenderExecution<ActivityFinishRuleContext>
    {
        /// <summary>
        /// Executes the concrete Rule.
        /// </summary>
        /// <param name="context">Rule's context to set any needed using resolved values.</param>
        /// <param name="resolver">The data provider to resolve any design time rule parameters.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void Run(ActivityFinishRuleContext context, IResolverContext resolver)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (resolver == null)
            {
                throw new ArgumentNullException("resolver");
            }

            // An activity with no outcomes finishes at once; otherwise it finishes only if at
            // least one non-empty outcome is resolved and set.
            context.FinishRule = context.ActivityInstance.Activity.Outcomes.Count == 0;
            var outcomes = resolver.ResolveValue<string[]>("Outcomes");
            foreach (var outcome in outcomes)
            {
                if (string.IsNullOrEmpty(outcome))
                {
                    continue;
                }

                context.FinishRule = true;
                context.ActivityInstance.SetOutcomeResult(outcome, true);
            }
        }
    }
}
