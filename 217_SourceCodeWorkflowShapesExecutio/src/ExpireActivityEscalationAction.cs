/*
 * Escalation action that sets chosen outcomes on the activity instance and then expires the
 * activity named by the resolver.
 */
using System;
using SourceCode.KO;
using SourceCode.Workflow.ItemReferences.Base;
using SourceCode.Workflow.Runtime.Extenders;

namespace SourceCode.Workflow.Shapes.Execution.Core
{
    public class ExpireActivityEscalationAction : IExtenderExecution<ActivityEscalationActionContext>
    {
        /// <exception cref="ArgumentNullException"></exception>
        public void Run(ActivityEscalationActionContext context, IResolverContext resolver)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (resolver == null)
            {
                throw new ArgumentNullException("resolver");
            }

            // Null or empty outcome names are skipped. Each remaining one is set on the activity
            // instance before ExpireActivity is called.
            foreach (var outcome in resolver.ResolveValue<string[]>("Outcomes"))
            {
                if (string.IsNullOrEmpty(outcome))
                {
                    continue;
                }

                context.ActivityInstance.SetOutcomeResult(outcome, true);
            }

            var actName = resolver.ResolveValue<string>("ActivityName");
            context.ExpireActivity(actName);
        }
    }
}
