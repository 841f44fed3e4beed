/*
 * Lets a process start only when its Condition value resolves true. On false, the context also
 * gets a failure message built from the resource text and the process name.
 */
using System;
using SourceCode.KO;
using SourceCode.Workflow.ItemReferences.Base;
using SourceCode.Workflow.Runtime.Extenders;

namespace SourceCode.Workflow.Shapes.Execution.Core
{
    public class ConditionalProcessStartRule : IExtenderExecution<ProcessStartRuleContext>
    {
        public void Run(ProcessStartRuleContext context, IResolverContext resolver)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (resolver == null)
            {
                throw new ArgumentNullException("resolver");
            }

            var success = resolver.ResolveValue<bool>("Condition");
            if (!success)
            {
                // The message is written only on failure; a passing start leaves Message as it
                // was.
                context.Message = String.Format(Resource.Conditional_Start_Failed, context.ProcessInstance.Process.Name);
            }
            context.Start = success;
        }
    }
}
