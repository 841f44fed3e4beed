/*
 * Converts a service object property into either a SmartObject property or a method parameter, and
 * in both cases stores XML-typed values as Text.
 */
namespace SourceCode.SmartObjects.Runtime.Extensions
{
    using System.Linq;
    using ServiceBrokerStore;
    using ServiceBrokerStore.Extensions;
    using ServiceBrokerStore.Model;

    internal static class ServiceObjectPropertyExtensions
    {
        /// <summary>
        /// The caller supplies name and displayName, which ServiceObjectExtensions.Create has
        /// already made unique. Only the description, service keys and type come from the property.
        /// </summary>
        public static SmartObjectMethodParameter CreateParameter(this ServiceObjectProperty serviceObjectProperty, string name, string displayName)
        {
            serviceObjectProperty.ThrowIfNull("serviceObjectProperty");

            var smartObjectMethodParameter = new SmartObjectMethodParameter
            {
                Name = name,
                DisplayName = displayName,
                Description = serviceObjectProperty.Description,
            };

            // Parameters keep the property's service keys, whereas CreateProperty sets an empty
            // key list.
            smartObjectMethodParameter.Metadata.ReplaceServiceKeys(serviceObjectProperty.ServiceKeys);

            if (serviceObjectProperty.SoType == SmartObjectDataType.Xml)
            {
                smartObjectMethodParameter.Type = SmartObjectDataType.Text;
            }
            else
            {
                smartObjectMethodParameter.Type = serviceObjectProperty.SoType;
            }

            return smartObjectMethodParameter;
        }

        public static SmartObjectProperty CreateProperty(this ServiceObjectProperty serviceObjectProperty)
        {
            serviceObjectProperty.ThrowIfNull("serviceObjectProperty");

            var smartObjectProperty = new SmartObjectProperty
            {
                Name = serviceObjectProperty.Name,
                DisplayName = serviceObjectProperty.DisplayName,
                Description = serviceObjectProperty.Description,
            };

            // This is a substring match that ignores case, so an ExtendType such as "Unique" or
            // "UniqueKey" sets Unique. A null ExtendType gives false, because ContainsIgnoreCase
            // returns false on null.
            if (serviceObjectProperty.ExtendType.ContainsIgnoreCase("unique"))
            {
                smartObjectProperty.Unique = true;
            }

            // XML becomes Text here, and the mapping that ServiceObjectExtensions.Create builds
            // adds the XPath "." for these properties.
            if (serviceObjectProperty.SoType == SmartObjectDataType.Xml)
            {
                smartObjectProperty.Type = SmartObjectDataType.Text;
            }
            else
            {
                smartObjectProperty.Type = serviceObjectProperty.SoType;
            }

            smartObjectProperty.Metadata.ReplaceServiceKeys(Enumerable.Empty<ServiceKey>());
            return smartObjectProperty;
        }
    }
}
