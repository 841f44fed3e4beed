using System;

namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

    /// <summary>
    /// Extension methods for service objects.
    /// </summary>
    internal static class ServiceObjectExtensions
    {
        /// <summary>
        /// Formats the parameters in the specified <paramref name="serviceObject"/>.
        /// </summary>
        /// <param name="serviceObject">The <see cref="SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject"/>.</param>
        /// <exception cref="System.ArgumentException">Throws if <paramref name="serviceObject"/> is null.</exception>
        internal static void FormatParameters(this ServiceObject serviceObject)
        {
            serviceObject.ThrowIfNull(nameof(serviceObject));

            // Only the first method's parameters are formatted; an object with no methods throws
            // on the index.
            foreach (var methodParameter  in serviceObject.Methods[0].MethodParameters)
            {
                methodParameter.Value = methodParameter.GetFormattedValue();
            }
        }

        /// <summary>
        /// Determines if the <see cref="SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject"/> is a type of Data service .
        /// </summary>
        /// <param name="serviceObject">The <see cref="SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject"/>.</param>
        /// <returns><c>true</c> if a Data object; otherwise <c>false</c>.</returns>
        internal static bool IsDataServiceObject(this ServiceObject serviceObject)
        {
            serviceObject.ThrowIfNull(nameof(serviceObject));

            // An object counts as a data object when its service properties contain an "Entity"
            // entry.
            return serviceObject.MetaData.ServiceProperties.Contains("Entity");
        }
    }
}
