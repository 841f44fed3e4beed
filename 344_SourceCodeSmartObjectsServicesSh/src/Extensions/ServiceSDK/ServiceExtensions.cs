namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK
{
    using global::System;
    using global::System.Globalization;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

    /// <summary>
    /// This class contains extension methods for <see cref="Service"/>.
    /// </summary>
    public static class ServiceExtensions
    {
        /// <summary>
        /// Returns the value for a given service configuration property.
        /// </summary>
        /// <param name="service">This <see cref="Service"/>.</param>
        /// <param name="servicePropertyName">Name of the service property.</param>
        /// <param name="defaultValue">The value to return if the service property is not defined.</param>
        /// <returns>A <see cref="string"/> representing the service configuration property value.</returns>
        public static string GetServicePropertyValue(this Service service, string servicePropertyName, string defaultValue = null)
        {
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            // A property that is present but null returns null, not defaultValue. defaultValue
            // applies only when the name is absent.
            if (service.Contains(servicePropertyName))
            {
                return service[servicePropertyName] == null ? null : service[servicePropertyName].ToString();
            }

            return defaultValue;
        }

        /// <summary>
        /// Returns the value for a given service configuration property.
        /// </summary>
        /// <param name="service">This <see cref="Service"/>.</param>
        /// <param name="servicePropertyName">Name of the service property.</param>
        /// <param name="defaultValue">The value to return if the service property is not defined.</param>
        /// <returns>A <see cref="bool"/> representing the service configuration property value.</returns>
        public static bool GetServicePropertyValue(this Service service, string servicePropertyName, bool defaultValue)
        {
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            if (service.Contains(servicePropertyName))
            {
                // A present property must hold "True" or "False", ignoring case and surrounding
                // white space. Any other text makes bool.Parse throw FormatException, and a null
                // value throws NullReferenceException.
                return bool.Parse(service[servicePropertyName].ToString());
            }

            return defaultValue;
        }
    }
}
