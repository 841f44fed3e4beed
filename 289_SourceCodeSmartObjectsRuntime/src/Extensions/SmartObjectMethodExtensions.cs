/*
 * Finds, ignoring case, whether a method list contains a method name.
 */
namespace SourceCode.SmartObjects.Runtime.Extensions
{
    using System.Collections.Generic;
    using System.Linq;
    using ServiceBrokerStore.Extensions;
    using ServiceBrokerStore.Model;

    public static class SmartObjectMethodExtensions
    {
        public static bool ContainsMethodIgnoreCase(this IEnumerable<SmartObjectMethod> methods, string methodName)
        {
            methodName.ThrowIfNullOrWhiteSpace("methodName");

            // A null list counts as holding nothing, and the name is validated before this check.
            if (methods == null)
            {
                return false;
            }

            return methods.Any(i => methodName.EqualsIgnoreCase(i.Name));
        }
    }
}
