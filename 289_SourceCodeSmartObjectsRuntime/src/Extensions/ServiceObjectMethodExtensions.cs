/*
 * Converts one service object method into a SmartObject method, copying its type, display text,
 * description and service keys.
 */
namespace SourceCode.SmartObjects.Runtime.Extensions
{
    using ServiceBrokerStore.Extensions;
    using ServiceBrokerStore.Model;

    internal static class ServiceObjectMethodExtensions
    {
        public static SmartObjectMethod Create(this ServiceObjectMethod serviceObjectMethod)
        {
            serviceObjectMethod.ThrowIfNull("serviceObjectMethod");

            // The name goes through GetNameFromDisplay while DisplayName is copied unchanged.
            // ServiceObjectExtensions.Create tests this converted name for duplicates.
            var smartObjectMethod = new SmartObjectMethod
            {
                Name = Authoring.SmartObjectDefinition.GetNameFromDisplay(serviceObjectMethod.Name),
                Type = serviceObjectMethod.Type,
                DisplayName = serviceObjectMethod.DisplayName,
                Description = serviceObjectMethod.Description,
            };

            smartObjectMethod.Metadata.ReplaceServiceKeys(serviceObjectMethod.ServiceKeys);
            return smartObjectMethod;
        }
    }
}
