/*
 * Applies the escalate-on rule to an event escalation context through EscalateOnRuleBase after
 * checking the arguments.
 */
using System;
using SourceCode.KO;
using SourceCode.Workflow.Runtime.Extenders;

namespace SourceCode.Workflow.Shapes.Execution.Core
{
    public class EventEscalateOnRule : EscalateOnRuleBase, IExtenderExecution<EventEscalationRuleContext>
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

            // The event context is passed on as the base context type.
            base.Run(context, resolver);
        }
    }
}
