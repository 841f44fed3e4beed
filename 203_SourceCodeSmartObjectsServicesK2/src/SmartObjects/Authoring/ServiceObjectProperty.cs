/*
 * Converts the properties of an authoring service object into records holding name, display name,
 * description and type name. The service-object overload passes null on when no object is given,
 * and the sequence overload turns that null into an empty result through EmptyIfNull, converting
 * lazily.
 */
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SAUTHORING = SourceCode.SmartObjects.Authoring;
namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Authoring
{

    public class ServiceObjectProperty
    {
        public string Description { get; set; }

        public string DisplayName { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public static ServiceObjectProperty Convert(SAUTHORING.ServiceObjectProperty value)
        {
            // Type holds whatever the property's Type renders through ToString.
            return new ServiceObjectProperty
            {
                Name = value.Name,
                DisplayName = value.DisplayName,
                Description = value.Metadata.Description,
                Type = value.Type.ToString(),
            };
        }

        public static IEnumerable<ServiceObjectProperty> GetEnumerator(SAUTHORING.ServiceObject serviceObject)
        {
            IEnumerable<SAUTHORING.ServiceObjectProperty> values = null;

            if (serviceObject != null)
            {
                // OfType skips any entry in Properties that is not an authoring
                // ServiceObjectProperty.
                values = serviceObject.Properties.OfType<SAUTHORING.ServiceObjectProperty>();
            }

            return GetEnumerator(values);
        }

        public static IEnumerable<ServiceObjectProperty> GetEnumerator(IEnumerable<SAUTHORING.ServiceObjectProperty> values)
        {
            foreach (var value in values.EmptyIfNull())
            {
                yield return Convert(value);
            }
        }
    }
}
