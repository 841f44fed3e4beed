/*
 * Reads an escalation due date, a days/hours/minutes/seconds interval, a repeat count and zone
 * settings from the resolver. It passes them to one of four SetEscalationRule overloads on the
 * context. EscalateOnRule and EventEscalateOnRule both call it.
 */
using System;
using SourceCode.KO;
using SourceCode.Workflow.ItemReferences.Base;
using SourceCode.Workflow.Runtime.Extenders;

namespace SourceCode.Workflow.Shapes.Execution.Core
{
    public class EscalateOnRuleBase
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

            // Every value except Zone is resolved up front, before the branching.
            DateTime dueDate = resolver.ResolveValue<DateTime>("EscalateDateTime");
            int escalateDays = resolver.ResolveValue<int>("EscalateDays");
            int escalateHours = resolver.ResolveValue<int>("EscalateHours");
            int escalateMinutes = resolver.ResolveValue<int>("EscalateMinutes");
            int escalateSeconds = resolver.ResolveValue<int>("EscalateSeconds");
            int escalateRepeatedTimes = resolver.ResolveValue<int>("EscalateRepeatedTimes");
            bool isUsingZones = resolver.ResolveValue<bool>("UseZones");
            bool isUsingDefaultZones = resolver.ResolveValue<bool>("UseDefaultZone");
            bool isUsingServerDefaultZone = resolver.ResolveValue<bool>("UseServerDefaultZone");

            // Zones off passes false. Zones on with the default zone passes true when the server
            // default is chosen, and no flag otherwise. Zones on without the default passes a zone
            // name.
            if (isUsingZones)
            {
                if (isUsingDefaultZones)
                {
                    if (isUsingServerDefaultZone)
                    {
                        // The same arguments as the zones-off call, but with true as the last
                        // argument.
                        context.SetEscalationRule(dueDate,
                                                  escalateDays,
                                                  escalateHours,
                                                  escalateMinutes,
                                                  escalateSeconds,
                                                  escalateRepeatedTimes,
                                                  true);
                    }
                    else
                    {
                        context.SetEscalationRule(dueDate,
                                                  escalateDays,
                                                  escalateHours,
                                                  escalateMinutes,
                                                  escalateSeconds,
                                                  escalateRepeatedTimes);
                    }
                }
                else
                {
                    // Only this branch resolves Zone, passing its name as the last argument.
                    context.SetEscalationRule(dueDate,
                                              escalateDays,
                                              escalateHours,
                                              escalateMinutes,
                                              escalateSeconds,
                                              escalateRepeatedTimes,
                                              resolver.ResolveValue<string>("Zone"));
                }
            }
            else
            {
                // With zones off the last argument is false, whatever UseDefaultZone and
                // UseServerDefaultZone hold.
                context.SetEscalationRule(dueDate,
                                          escalateDays,
                                          escalateHours,
                                          escalateMinutes,
                                          escalateSeconds,
                                          escalateRepeatedTimes,
                                          false);
            }
        }
    }
}
