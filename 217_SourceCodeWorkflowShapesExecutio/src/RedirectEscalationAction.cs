/*
 * Escalation action that adds the resolved destinations to the context and flags a redirect when
 * any were added.
 */
using System;
using SourceCode.KO;
using SourceCode.Workflow.ItemReferences.Base;
using SourceCode.Workflow.Runtime.Extenders;

namespace SourceCode.Workflow.Shapes.Execution.Core
{
    public class RedirectEscalationAction : IExtenderExecution<ActivityEscalationActionContext>
    {
        public void Run(ActivityEscalationActionContext context, IResolverContext resolver)
        {
            if (resolver == null)
            {
                throw new ArgumentNullException("resolver");
            }

            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            var destinations = resolver.ResolveValue<string[][]>("Destinations");
            var redirect = false;
            // Each entry is [type, destination]. Items after index 1 are ignored, and an entry
            // with fewer than two items throws IndexOutOfRangeException.
            foreach (string[] currentDest in destinations)
            {
                string type = currentDest[0];
                string dest = currentDest[1];
                var destType = KO.DestinationType.User;
                Enum.TryParse(type, out destType);
                context.Destinations.Add(destType, dest);
                redirect = true;
            }
            // Redirect is true only when at least one destination was added; an empty list leaves
            // it false.
            context.Redirect = redirect;
        }
    }
}
