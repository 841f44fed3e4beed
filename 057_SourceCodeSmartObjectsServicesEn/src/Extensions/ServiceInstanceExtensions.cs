using System;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.ServiceModel.Description;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.WCFService.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using WcfSamples.DynamicProxy;

namespace SourceCode.SmartObjects.Services.Endpoints.WCFService.Extensions
{
    /// <summary>
    /// Represents extension methods for the <see cref="ServiceInstance" /> class.
    /// </summary>
    public static class ServiceInstanceExtensions
    {
        /// <summary>
        /// Gets the "Proxy Assembly Types" <see cref="ServiceFolder" /> from the given <see cref="ServiceInstance" />,
        /// or creates it if it does not exist.
        /// </summary>
        /// <param name="serviceInstance">The <see cref="ServiceInstance" />.</param>
        /// <returns>The "Proxy Assembly Types" <see cref="ServiceFolder" />.</returns>
        public static ServiceFolder GetProxyAssemblyTypesFolder(this ServiceInstance serviceInstance)
        {
            // The folder is looked up by its localized display name, not by its Name, so a folder
            // with that display name is reused whatever its Name is.
            var serviceFolder = serviceInstance.ServiceFolders.GetServiceFolder(Resources.ProxyAssemblyTypes_Folder_DisplayName);

            if (serviceFolder != null)
            {
                return serviceFolder;
            }

            serviceFolder = new ServiceFolder();

            // The Name is made unique against existing folders, so it may differ from the constant
            // when that name is taken.
            serviceFolder.Name = serviceInstance.GetUniqueServiceFolderName(Constants.ProxyAssemblyTypesFolder);

            serviceFolder.MetaData.DisplayName = Resources.ProxyAssemblyTypes_Folder_DisplayName;

            // The new folder is added to the instance so that a later call finds it instead of
            // creating a second one.
            serviceInstance.ServiceFolders.Create(serviceFolder);

            return serviceFolder;
        }

        /// <summary>
        /// Sets <paramref name="proxy" />'s credentials based on what's set in <paramref name="serviceInstance" />.
        /// </summary>
        /// <param name="serviceInstance">The current <see cref="ServiceInstance" />.</param>
        /// <param name="proxy">The <see cref="DynamicProxy" /> to set the credentials for.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="proxy" /> is <see langword="null" />.
        /// </exception>
        public static void SetCredentials(this ServiceInstance serviceInstance, DynamicProxy proxy)
        {
            if (proxy == null)
            {
                throw new ArgumentNullException("proxy");
            }

            var clientCredentials =
                proxy.ChannelFactory.Endpoint.Behaviors.OfType<ClientCredentials>().FirstOrDefault();

            // A credential of any type other than NetworkCredential becomes null here.
            var credential = serviceInstance.GetCredentials() as NetworkCredential;

            // When the endpoint has a ClientCredentials behavior, the stored account is sent as a
            // user name and password; otherwise it is passed as the Windows client credential.
            if (clientCredentials == null)
            {
                proxy.Credentials.Windows.ClientCredential = credential;
            }
            else
            {
                // use ClientCredentials credentials.
                clientCredentials.UserName.UserName = credential.UserName;
                // With a ClientCredentials behavior present, a null credential from above fails
                // here with a NullReferenceException.
                clientCredentials.UserName.Password = credential.Password;
            }

            // Impersonation is only ever raised, never lowered, so a level set earlier on the
            // proxy stays when Impersonate is false.
            if (serviceInstance.ServiceConfiguration.ServiceAuthentication.Impersonate)
            {
                proxy.Credentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Impersonation;
            }
        }
    }
}
