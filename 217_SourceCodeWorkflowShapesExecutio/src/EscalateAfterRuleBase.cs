/*
 * Reads an escalation delay in days, hours, minutes and seconds, a repeat count and zone settings
 * from the resolver. It passes them to the matching SetEscalationRule overload on the context.
 * Both the activity and event escalate-after rules use it.
 */
using System;
using SourceCode.KO;
using SourceCode.Workflow.ItemReferences.Base;
using SourceCode.Workflow.Runtime.Extenders;

namespace SourceCode.Workflow.Shapes.Execution.Core
{
    public class EscalateAfterRuleBase
    {
        internal void Run(EscalationRuleContextBase context, IResolverContext resolver)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (resolver == null)
            {
                throw new ArgumentNullException("resolver");
            }

            int days = resolver.ResolveValue<int>("EscalateDays");
            int hours = resolver.ResolveValue<int>("EscalateHours");
            int minutes = resolver.ResolveValue<int>("EscalateMinutes");
            int seconds = resolver.ResolveValue<int>("EscalateSeconds");
            int repeatedTimes = resolver.ResolveValue<int>("EscalateRepeatedTimes");
            bool isUsingZones = resolver.ResolveValue<bool>("UseZones");
            bool isUsingDefaultZones = resolver.ResolveValue<bool>("UseDefaultZone");
            bool isUsingServerDefaultZone = resolver.ResolveValue<bool>("UseServerDefaultZone");

            // Four cases. Zones off passes false. Zones on with the default zone passes true when
            // the server default is chosen, and no flag otherwise. Zones on without the default
            // passes the resolved Zone name.
            if (isUsingZones)
            {
                if (isUsingDefaultZones)
                {
                    if (isUsingServerDefaultZone)
                    {
                        context.SetEscalationRule(days, hours, minutes, seconds, repeatedTimes, true);
                    }
                    else
                    {
                        context.SetEscalationRule(days, hours, minutes, seconds, repeatedTimes);
                    }
                }
                else
                {
                    // Zone is resolved only in this branch.
                    context.SetEscalationRule(days, hours, minutes, seconds, repeatedTimes, resolver.ResolveValue<string>("Zone"));
                }
            }
            else
            {
                context.SetEscalationRule(days, hours, minutes, seconds, repeatedTimes, false);
            }
        }
    }
}
