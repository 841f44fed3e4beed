namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions
{
    using System;
    using Common.Extensions;
    using ServiceSDK.Objects;

    /// <summary>
    /// Custom extensions for <see cref="ServiceInstance"/> instances.
    /// </summary>
    public static class ServiceInstanceExtensions
    {
        /// <summary>
        /// Adds the setting that says whether the descriptor is read with the instance's
        /// authentication; on by default.
        /// </summary>
        public static void AddAuthForDescribeConfigurationSettings(this ServiceInstance serviceInstance)
        {
            if (serviceInstance == null)
            {
                throw new ArgumentNullException(nameof(serviceInstance));
            }

            serviceInstance.ServiceConfiguration.Add(Common.Properties.Resources.AddAuthForDescribe, false, true.ToString());
        }

        /// <summary>
        /// Gets the folder containing the endpoint service objects for the specified service instance.
        /// </summary>
        /// <param name="serviceInstance">The service instance.</param>
        /// <param name="displayName">The folder display name.</param>
        /// <returns>The endpoint service object folder for the specified service instance.</returns>
        public static ServiceFolder GetEndpointServiceObjectFolder(this ServiceInstance serviceInstance, string displayName)
        {
            if (serviceInstance == null)
            {
                throw new ArgumentNullException(nameof(serviceInstance));
            }

            if (displayName == null)
            {
                throw new ArgumentNullException(nameof(displayName));
            }

            // An existing folder is reused by display name, so repeated calls never create a
            // duplicate folder.
            var folder = serviceInstance.ServiceFolders.GetServiceFolder(displayName);
            if (folder == null)
            {
                folder = new ServiceFolder
                {
                    Name = serviceInstance.GetUniqueServiceFolderName(displayName),
                    MetaData = { DisplayName = displayName },
                };

                serviceInstance.ServiceFolders.Create(folder);
            }

            return folder;
        }
    }
}
