/*
 * Looks up service keys by exact name, including the serviceobject key that records which service
 * object a generated SmartObject came from.
 */
namespace SourceCode.SmartObjects.Runtime.Extensions
{
    using System.Collections.Generic;
    using System.Linq;
    using ServiceBrokerStore;
    using ServiceBrokerStore.Extensions;
    using ServiceBrokerStore.Model;

    internal static class ServiceKeyExtensions
    {
        public static bool ContainsBaseServiceObject(this IEnumerable<ServiceKey> values, string serviceObjectName)
        {
            values.ThrowIfNull("values");

            var serviceObjectKey = values.GetServiceKey("serviceobject");
            // The == operator compares ordinally and with case, unlike the ignore-case lookups
            // elsewhere.
            return serviceObjectKey.Value == serviceObjectName;
        }

        public static ServiceKey GetServiceKey(this IEnumerable<ServiceKey> values, string name)
        {
            values.ThrowIfNull("values");
            // Returns the first key with exactly this name, or null when none matches.
            return values.FirstOrDefault(i => i.Name == name);
        }
    }
}
