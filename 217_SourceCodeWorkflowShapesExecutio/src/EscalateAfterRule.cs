/*
 * Applies the escalate-after rule to an activity escalation context by checking the arguments and
 * handing the work to EscalateAfterRuleBase.Run.
 */
using System;
using SourceCode.KO;
using SourceCode.Workflow.ItemReferences.Base;
using SourceCode.Workflow.Runtime.Extenders;

namespace SourceCode.Workflow.Shapes.Execution.Core
{
    public class EscalateAfterRule : EscalateAfterRuleBase, IExtenderExecution<ActivityEscalationRuleContext>
    {
        /// <exception cref="ArgumentNullException"></exception>
        public void Run(ActivityEscalationRuleContext context, IResolverContext resolver)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (resolver == null)
            {
                throw new ArgumentNullException("resolver");
            }

            // The activity context is passed on as the EscalationRuleContextBase that the base
            // method takes.
            base.Run(context, resolver);
        }
    }
}
