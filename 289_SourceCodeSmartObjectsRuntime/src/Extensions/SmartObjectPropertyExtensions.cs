/*
 * Finds a property by name within a property list, ignoring case.
 */
namespace SourceCode.SmartObjects.Runtime.Extensions
{
    using System.Collections.Generic;
    using System.Linq;
    using ServiceBrokerStore.Extensions;
    using ServiceBrokerStore.Model;

    public static class SmartObjectPropertyExtensions
    {
        public static SmartObjectProperty GetPropertyIgnoreCase(this IEnumerable<SmartObjectProperty> properties, string propertyName)
        {
            propertyName.ThrowIfNullOrWhiteSpace("propertyName");

            // A null list or no match gives null. When several properties match, the first in list
            // order is returned.
            if (properties == null)
            {
                return null;
            }

            return properties.Where(i => propertyName.EqualsIgnoreCase(i.Name)).FirstOrDefault();
        }
    }
}
