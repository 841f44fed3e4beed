/*
 * Finds or creates a service object's query-options property, and identifies custom properties by
 * an enum tag attached to them rather than by name. GetCustomProperty scans the object's
 * properties and uses GetCustomPropertyType to classify each one. AddQueryOptionsProperty relies
 * on that lookup so repeated calls return the property already added instead of creating another.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Helpers
{
    using System.Linq;
    using ServiceSDK.Objects;
    using Extensions;
    using Common.Extensions;
    using Enums;
    using Properties;

    internal static class CustomPropertyTypeHelper
    {
        internal static Property AddQueryOptionsProperty(this ServiceObject serviceObject)
        {
            var queryOptionsProperty = serviceObject.GetCustomProperty(CustomPropertyType.QueryOptions);

            if (queryOptionsProperty == null)
            {
                string propertyName = Resources.QueryOptions_DisplayName;
                // The stored name is made unique among existing properties, while the display name
                // keeps the plain resource text.
                string uniquePropertyName = serviceObject.GetUniquePropertyName(propertyName);

                queryOptionsProperty = new Property()
                {
                    Name = uniquePropertyName
                };

                queryOptionsProperty.MetaData.DisplayName = propertyName;

                serviceObject.Properties.Create(queryOptionsProperty);

                // Tagging after Create is what lets GetCustomProperty find this property on the
                // next call; without it every call would add a new property.
                queryOptionsProperty.AddEnumServiceElement(CustomPropertyType.QueryOptions);
            }

            return queryOptionsProperty;
        }

        internal static Property GetCustomProperty(this ServiceObject serviceObject, CustomPropertyType customPropertyType)
        {
            // Returns the first match in property order, or null when none matches; non-Property
            // entries are skipped by OfType.
            return serviceObject.Properties
                                .OfType<Property>()
                                .FirstOrDefault(i => i.GetCustomPropertyType() == customPropertyType);
        }

        internal static CustomPropertyType? GetCustomPropertyType(this Property property)
        {
            if (property == null)
            {
                return null;
            }

            // The enum tag is checked first, so a tagged property is never reported as Endpoint
            // even if it also has an endpoint property type.
            CustomPropertyType? customPropertyType = property.GetEnumServiceElement<CustomPropertyType>();

            if (customPropertyType != null)
            {
                return customPropertyType;
            }

            if (property.GetEndpointPropertyType() != null)
            {
                return CustomPropertyType.Endpoint;
            }

            return null;
        }
    }
}
