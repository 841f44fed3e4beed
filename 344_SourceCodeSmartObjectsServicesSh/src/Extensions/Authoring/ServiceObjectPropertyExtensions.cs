using System;
using System.Linq;

using SourceCode.SmartObjects.Authoring;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.Authoring
{
    /// <summary>
    /// Extension to the <see cref="ServiceObjectProperty"/> class.
    /// </summary>
    public static class ServiceObjectPropertyExtensions
    {
        /// <summary>
        /// Get an existing <see cref="ServiceObjectProperty"/> from the <see cref="ServiceObjectPropertyCollection"/>.
        /// </summary>
        /// <param name="serviceObjectProperties">The collection to get the value from.</param>
        /// <param name="serviceObjectPropertyName">Property name. Cannot be empty.</param>
        /// <returns>
        /// Single <see cref="ServiceObjectProperty"/>.
        /// </returns>
        public static ServiceObjectProperty
            GetServiceObjectPropertyValue(this ServiceObjectPropertyCollection serviceObjectProperties,
                string serviceObjectPropertyName)
        {
            if (serviceObjectProperties == null)
                throw new ArgumentNullException(nameof(serviceObjectProperties));

            // Names are matched ignoring case, and the first match wins.
            var element =
                serviceObjectProperties.Cast<ServiceObjectProperty>().FirstOrDefault(
                    serviceObjectProp =>
                        serviceObjectProp.Name.Equals(serviceObjectPropertyName, StringComparison.OrdinalIgnoreCase));

            // This returns null when no property has that name. Callers must check before use.
            return element;
        }
    }
}
