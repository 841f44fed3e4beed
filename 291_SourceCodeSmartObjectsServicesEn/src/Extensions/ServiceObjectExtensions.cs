namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions
{
    using System;
    using System.Linq;
    using ServiceSDK.Objects;
    using ServiceSDK.Types;

    /// <summary>
    /// Custom extensions for <see cref="ServiceObject"/> instances.
    /// </summary>
    public static class ServiceObjectExtensions
    {
        /// <summary>
        /// Gets the index of the Serialize method.
        /// </summary>
        /// <param name="serviceObject">The <see cref="ServiceObject"/> on which to find the method index.</param>
        /// <returns>Returns the index of the serialize method.</returns>
        public static int GetSerializeMethodIndex(this ServiceObject serviceObject)
        {
            if (serviceObject == null)
            {
                throw new ArgumentNullException(nameof(serviceObject));
            }

            // Matching is case-sensitive on the exact name "Serialize".
            var serialize = serviceObject.Methods.FirstOrDefault(i => i.Name == "Serialize");

            // We want to return a default value when it doesn't exist.
            return serviceObject.Methods.IndexOf(serialize) < 0 ? 0 : serviceObject.Methods.IndexOf(serialize);
        }

        /// <summary>
        /// Ensures the service object type is correctly defined.
        /// </summary>
        /// <param name="serviceObject">The <see cref="ServiceObject"/> to validate the type on.</param>
        /// <returns>Returns the service object with its typed defined.</returns>
        public static ServiceObject Validate(this ServiceObject serviceObject)
        {
            if (serviceObject == null)
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(serviceObject.Type))
            {
                serviceObject.Type = serviceObject.Name;
            }

            return serviceObject;
        }

        /// <summary>
        /// Gets the <see cref="ServiceInstance"/> associated with the <see cref="ServiceObject"/>.
        /// </summary>
        /// <param name="serviceObject">The <see cref="ServiceObject"/> used to get the <see cref="ServiceInstance"/>.</param>
        /// <returns>Returns an instance of the <see cref="ServiceInstance"/>.</returns>
        public static ServiceInstance GetServiceInstance(this ServiceObject serviceObject)
        {
            // Expects the object to be attached under a folder within an instance; a detached
            // object has no parent to follow.
            return serviceObject.Parent.Parent;
        }
    }
}
