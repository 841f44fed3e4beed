/*
 * Tests whether any property in a sequence has a given name or display name, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.ServiceBrokerStore.Model;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Extensions
{
    internal static class SmartObjectPropertyExtensions
    {
        /// <summary>
        /// Uses invariant-culture case folding, and every property's Name must be non-null or the
        /// lambda throws.
        /// </summary>
        internal static bool ContainsName(this IEnumerable<SmartObjectProperty> smartObjectProperties, string serviceObjectName) =>
            smartObjectProperties.Any(x => x.Name.Equals(serviceObjectName, StringComparison.InvariantCultureIgnoreCase));

        /// <summary>
        /// Uses ordinal case folding and dereferences Metadata, so every property needs a Metadata
        /// with a non-null DisplayName.
        /// </summary>
        internal static bool ContainsDisplayName(this IEnumerable<SmartObjectProperty> smartObjectProperties, string displayName) =>
            smartObjectProperties.Any(smartProp => smartProp.Metadata.DisplayName.Equals(displayName, StringComparison.OrdinalIgnoreCase));
    }
}
