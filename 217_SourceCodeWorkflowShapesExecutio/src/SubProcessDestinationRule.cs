/*
 * Sets the slot data of a sub process destination rule from SlotInstanceData and makes the slot
 * count equal to its length.
 */
using System;
using SourceCode.KO;
using SourceCode.Workflow.ItemReferences.Base;
using SourceCode.Workflow.Runtime.Extenders;

namespace SourceCode.Workflow.Shapes.Execution.Core
{
    /// <summary>
    /// Rule class for a sub process
    /// </summary>
    public class SubProcessDestinationRule : IExtenderExecution<DestinationRuleContext>
    {

        public void Run(DestinationRuleContext context, IResolverContext resolver)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (resolver == null)
            {
                throw new ArgumentNullException("resolver");
            }

            context.SlotInstanceData = resolver.ResolveValue<string[]>("SlotInstanceData");
            // Four data entries give four slots; unlike DestinationRule, there is no fixed Slots
            // value here.
            context.Slots = context.SlotInstanceData.Length;
        }
    }
}
