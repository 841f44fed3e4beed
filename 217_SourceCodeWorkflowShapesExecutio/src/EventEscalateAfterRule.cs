/*
 * Applies the escalate-after rule to an event escalation context through EscalateAfterRuleBase
 * after checking the arguments.
 */
using System;
using SourceCode.KO;
using SourceCode.Workflow.ItemReferences.Base;
using SourceCode.Workflow.Runtime.Extenders;

namespace SourceCode.Workflow.Shapes.Execution.Core
{
    public class EventEscalateAfterRule : EscalateAfterRuleBase, IExtenderExecution<EventEscalationRuleContext>
    {
        public void Run(EventEscalationRuleContext context, IResolverContext resolver)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (resolver == null)
            {
                throw new ArgumentNullException("resolver");
            }

            // The event context is passed on as the EscalationRuleContextBase that the base method
            // takes.
            base.Run(context, resolver);
        }
    }
}
