using System;
using SourceCode.Workflow.Runtime.Extenders;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.KO;

namespace SourceCode.Workflow.Shapes.Execution.Core 
{
    /// <summary>
    /// Ends the running process instance with the resolved reason.
    /// </summary>
    public class TerminatePrecedingRule : IExtenderExecution<PrecedingRuleContext>
    {
        public void Run(PrecedingRuleContext context, IResolverContext resolver)
        {
            if (context == null) 
            {
                throw new ArgumentNullException("context");
            }
            if (resolver == null) 
            {
                throw new ArgumentNullException("resolver");
            }

			// Setting it to true, since we are terminating, so we don't need to check for duplicates anymore
			context.PrecedingRule = true;

			// Terminate runs after PrecedingRule is set, so the flag is already in place when the
			// instance ends.
			context.ProcessInstance.Terminate(resolver.ResolveValue<string>("TerminationReason"));
		}
	}
}
