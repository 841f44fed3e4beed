using System;
using System.Linq;

using SourceCode.SmartObjects.Authoring;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.Authoring
{
    /// <summary>
    /// Extension to the <see cref="ServiceElementDefinitionCollection"/> class.
    /// </summary>
    public static class ServiceElementExtensions
    {
        /// <summary>
        /// Get the value of an existing <see cref="ServiceElementDefinition"/> from the <see cref="ServiceElementDefinitionCollection"/>.
        /// </summary>
        /// <param name="serviceElements"><see cref="ServiceElementDefinitionCollection"/>.<br/>The collection to get the value from.</param>
        /// <param name="serviceElementName">Property name. Cannot be empty.</param>
        /// <param name="defaultValue">If the provided key does not exist return the default value.</param>
        /// <returns>
        /// The value of the matching <see cref="ServiceElementDefinition"/>.
        /// </returns>
        public static string GetServiceElementValue(
            this ServiceElementDefinitionCollection serviceElements,
            string serviceElementName,
            string defaultValue)
        {
            if (serviceElements == null)
                throw new ArgumentNullException(nameof(serviceElements));

            // Names are matched ignoring case, and only the first match is used. A null element
            // name throws here.
            var serviceElement = serviceElements
                .Cast<ServiceElementDefinition>()
                .FirstOrDefault(element =>
                    element.Name.Equals(serviceElementName, StringComparison.OrdinalIgnoreCase));

            // The default is returned only when no element has that name. An element that exists
            // with a null value returns null.
            if (serviceElement == null)
                return defaultValue;

            return serviceElement.Value;
        }
    }
}
