/*
 * Lets callers skip adding a duplicate mapping to an execution block.
 */
namespace SourceCode.SmartObjects.Runtime.Extensions
{
    using System.Linq;
    using ServiceBrokerStore.Extensions;
    using ServiceBrokerStore.Model;

    internal static class ExecutionBlockExtensions
    {
        public static bool ContainsMapping(this ExecutionBlock executionBlock, Mapping executionBlockMapping)
        {
            executionBlock.ThrowIfNull("executionBlock");
            executionBlockMapping.ThrowIfNull("executionBlockMapping");

            // Names match ignoring case, but the element type must match exactly, so a property
            // and a parameter that are both named Id count as different mappings.
            return executionBlock.Mappings.Any(i => i.ServiceObjectElementName.EqualsIgnoreCase(executionBlockMapping.ServiceObjectElementName) && i.ServiceObjectElementType == executionBlockMapping.ServiceObjectElementType);
        }
    }
}
