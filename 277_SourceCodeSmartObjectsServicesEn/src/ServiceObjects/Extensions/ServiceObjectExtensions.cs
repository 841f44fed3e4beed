/*
 * Finds properties on a service object by their service metadata. The id property is found by its
 * sobjectfieldtype tag, with a fallback on its name; any property can be found by an enum value
 * stored through AddEnumServiceElement.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Extensions
{
    internal static class ServiceObjectExtensions
    {
        #region Internal Methods

        internal static ServiceSDK.Objects.Property GetIdProperty(this ServiceSDK.Objects.ServiceObject serviceObject)
        {
            string value;
            foreach (var property in serviceObject.Properties)
            {
                // If the SalesforceFieldType == Id then use this property.
                value = Convert.ToString(property.MetaData.ServiceProperties["sobjectfieldtype"], CultureInfo.InvariantCulture);
                // The comparison is exact, so a tag of "ID" does not match. A property named "Id"
                // is used only when no tag matches, and null is returned when neither exists.
                if (value == "id")
                {
                    return property;
                }
            }

            // No property is the id property, fall back to the same name as Salesforce
            return serviceObject.Properties.FirstOrDefault(i => i.Name == "Id");
        }

        internal static ServiceSDK.Objects.Property GetProperty<T>(this ServiceSDK.Objects.ServiceObject serviceObject, T salesforcePropertyType) where T : struct
        {
            // Returns the first property whose stored enum element parses to
            // salesforcePropertyType, or null when none does.
            return serviceObject.Properties
                .Select(p => new { p, type = p.MetaData.GetEnumServiceElement<T>() })
                .Where(a => a.type.HasValue && a.type.Value.Equals(salesforcePropertyType))
                .Select(a => a.p)
                .FirstOrDefault();
        }
    }
}
#endregion
