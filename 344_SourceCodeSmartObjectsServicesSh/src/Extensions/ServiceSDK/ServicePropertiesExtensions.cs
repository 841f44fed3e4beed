/*
 * Resolves a method's property names into the matching Property objects of a service object, for
 * one kind of list at a time: input, return or required.
 */
using System.Collections.Generic;

using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK
{
    /// <summary>
    /// Provides <see cref="SourceCode.SmartObjects.Services.ServiceSDK.Objects.Properties"/> extension methods.
    /// </summary>
    public static class ServicePropertiesExtensions
    {
        /// <summary>
        /// Gets all properties of the given <paramref name="propertyType"/> associated with the <paramref name="method"/>.
        /// </summary>
        /// <param name="serviceObjectProperties"></param>
        /// <param name="method"></param>
        /// <param name="propertyType"></param>
        /// <returns></returns>
        public static IList<Property> GetMethodProperties(this SourceCode.SmartObjects.Services.ServiceSDK.Objects.Properties serviceObjectProperties, Method method, PropertyType propertyType)
        {
            // A new list is built on each call; a PropertyType not handled below leaves it empty
            // rather than throwing.
            var properties = new List<Property>();

            switch (propertyType)
            {
                case PropertyType.Input:
                    // Names are resolved through the collection's indexer in the order the method
                    // lists them, so the result lines up with method.InputProperties index by
                    // index.
                    for (int i = 0; i < method.InputProperties.Count; i++)
                        properties.Add(serviceObjectProperties[method.InputProperties[i]]);
                    break;
                case PropertyType.Return:
                    for (int i = 0; i < method.ReturnProperties.Count; i++)
                        properties.Add(serviceObjectProperties[method.ReturnProperties[i]]);
                    break;
                case PropertyType.Required:
                    // Required names come from the method's validation settings rather than from
                    // its input list.
                    for (int i = 0; i < method.Validation.RequiredProperties.Count; i++)
                        properties.Add(serviceObjectProperties[method.Validation.RequiredProperties[i]]);
                    break;
            }

            return properties;
        }
    }
}
