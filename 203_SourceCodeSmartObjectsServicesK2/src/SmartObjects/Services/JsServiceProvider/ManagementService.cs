namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Services.JsServiceProvider
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Net.Http;
    using System.Security.Cryptography.X509Certificates;
    using SourceCode.Hosting.Client.BaseAPI;
    using SourceCode.Hosting.Server.Interfaces;
    using SourceCode.JsServiceProvider.Common;
    using SourceCode.SmartObjects.Management;
    using SourceCode.SmartObjects.Services.K2Management.Properties;
    using SourceCode.SmartObjects.Services.K2Management.SmartObjects.Services.JsServiceProvider.Models;
    using SourceCode.SmartObjects.Services.Management;

    /// <summary>
    /// The Modern JS (ES3) service provider.
    /// </summary>
    public class ManagementService : K2ManagementServer<SmartObjectManagementServer>
    {
        /// <summary>
        /// This id identifies the service's own configured type, whose endpoint becomes the HTTP
        /// client's base address.
        /// </summary>
        private const string ServiceTypeId = "cbd458cf-c335-4a9a-831c-c139f9767225";
        private const string FeatureName = "JsServiceProvider";

        private static readonly object s_clientLock = new object();

        private static Guid s_environmentId;
        private static bool s_isFeatureEnabled;
        /// <summary>
        /// Static and shared across instances; the internal constructor overwrites it for all of
        /// them.
        /// </summary>
        private static IJsspClient _jsspClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="ManagementService"/> class.
        /// </summary>
        /// <param name="brokerBase">brokerbase reference</param>
        /// <exception cref="System.ArgumentNullException">brokerBase must not be null</exception>
        public ManagementService(BrokerBase brokerBase)
            : base(brokerBase)
        {
            if (brokerBase == null)
            {
                throw new ArgumentNullException("brokerBase");
            }

            Init(brokerBase.ServiceMarshalling);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ManagementService"/> class.
        /// </summary>
        /// <param name="jsspClient">HttpClient for Jssp</param>
        internal ManagementService(IJsspClient jsspClient)
            : base(null)
        {
            // Replaces the shared client, and no feature check or Init is run on this path.
            _jsspClient = jsspClient;
        }

        /// <summary>
        /// Creates a worker service within the service account sandbox based on the passed in file base64 string and fileName.
        /// </summary>
        /// <param name="SystemName">System name for the SourceID</param>
        /// <param name="File">base64 encoded string of a JavaScript file.</param>
        /// <param name="DisplayName">nice name for the service type</param>
        /// <param name="Description">Optional description</param>
        /// <returns>
        /// The Object containing the script id, serviceTypeGUID and status
        /// </returns>
        public JsspReturn UpsertFromFile(string SystemName, string File, string DisplayName, string Description = null)
        {
            return Upsert(systemName: SystemName, displayName: DisplayName, fileUrl: null, file: File, description: Description);
        }

        /// <summary>
        /// Creates a worker service within the service account sandbox based on the js script uploaded to the fileURL
        /// </summary>
        /// <param name="SystemName">System name for the SourceID</param>
        /// <param name="FileURL">valid url pointing to a JavaScript file.</param>
        /// <param name="DisplayName">nice name for the service type</param>
        /// <param name="Description">Optional description</param>
        /// <returns>
        /// The Object containing the script id, serviceTypeGUID and status
        /// </returns>
        /// <exception cref="Exception">You must specify a File URL or a File when creating service types.</exception>
        public JsspReturn UpsertFromUrl(string SystemName, string FileURL, string DisplayName, string Description = null)
        {
            return Upsert(systemName: SystemName, displayName: DisplayName, fileUrl: FileURL, file: null, description: Description);
        }

        /// <summary>
        /// Creates the service type.
        /// </summary>
        /// <param name="systemName">Name of the system.</param>
        /// <param name="displayName">Name of the display.</param>
        /// <param name="fileUrl">The file URL.</param>
        /// <param name="file">The file.</param>
        /// <param name="description">The description.</param>
        /// <returns>
        /// The Object containing the script id, serviceTypeGUID and status
        /// </returns>
        /// <exception cref="Exception">You must specify a File URL or a File when creating service types.</exception>
        private JsspReturn Upsert(string systemName, string displayName, string fileUrl, string file, string description = null)
        {
            systemName = systemName?.Trim();
            ContainsInvalidChars(inputName: "System Name", value: systemName);

            displayName = displayName?.Trim();

            fileUrl = fileUrl?.Trim();

            // At least one source is required; a whitespace-only URL survives because it was
            // trimmed first and is then empty, so it fails here too.
            if (string.IsNullOrWhiteSpace(file) && string.IsNullOrEmpty(fileUrl))
            {
                throw new Exception("You must specify a File URL or a File when creating service types.");
            }

            // The script is uploaded before the service type is checked, so a later failure such
            // as a missing display name leaves the uploaded script in place.
            Guid serviceId = AsyncHelper.RunSync(() => _jsspClient.SendScript(method: HttpMethod.Put, fileUrl, fileName: systemName, base64File: file));

            // Existing types are matched by host prefix, while the stored path is the full
            // services URL for this script.
            var endpoint = _jsspClient.BaseAddress.ToString();
            var scriptPath = _jsspClient.GetServicesUriBuilderForScript(scriptId: serviceId).ToString();

            // After we have a nice script to use in the SB internals stuff, we need to create the service type
            ServiceManagementServer managementServer = GetBaseAPIServer<ServiceManagementServer>();
            using (BaseAPI connection = managementServer.Connection)
            {
                ReadOnlyCollection<ServiceTypeInfo> serviceTypes = ServiceTypeInfoList.Create(managementServer.GetServiceTypes());

                foreach (ServiceTypeInfo kvp in serviceTypes)
                {
                    // The same name registered under another endpoint does not match, so a new
                    // type is created next to it.
                    if (kvp.Name.Equals(systemName, StringComparison.InvariantCultureIgnoreCase) && kvp.Path.StartsWith(endpoint, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The original name casing is kept on update; the path is moved to the new
                        // script id.
                        managementServer.UpdateServiceType(kvp.Guid, kvp.Name, string.IsNullOrWhiteSpace(displayName) ? kvp.DisplayName : displayName, string.IsNullOrEmpty(description) ? kvp.Description : description, scriptPath, scriptPath);
                        return new JsspReturn { ScriptID = serviceId, ServiceTypeGuid = kvp.Guid, Status = Status.Updated.ToString() };
                    }
                }

                if (string.IsNullOrWhiteSpace(displayName))
                {
                    throw new Exception("Display name is required when creating a service type.");
                }

                var serviceTypeGuid = Guid.NewGuid();
                managementServer.RegisterServiceType(serviceTypeGuid, systemName, displayName, description, scriptPath, scriptPath);

                return new JsspReturn { ScriptID = serviceId, ServiceTypeGuid = serviceTypeGuid, Status = Status.Created.ToString() };
            }
        }

        /// <summary>
        /// The request is not disposed, and a failed response throws from HandleResponse.
        /// </summary>
        public void DeleteScript(string SystemName)
        {
            SystemName = SystemName?.Trim();

            ContainsInvalidChars(inputName: "System Name", value: SystemName);

            var uriBuilder = _jsspClient.GetScriptUriBuilder(scriptName: SystemName);
            var request = new HttpRequestMessage(method: HttpMethod.Delete, requestUri: uriBuilder.Uri);
            AsyncHelper.RunSync(() => _jsspClient.SendAndHandle(request, SystemName));
        }

        public void DeleteScriptandServiceType(string systemName)
        {
            systemName = systemName?.Trim();

            ContainsInvalidChars(inputName: "System Name", value: systemName);

            var endpoint = _jsspClient.BaseAddress.ToString();

            ServiceManagementServer managementServer = GetBaseAPIServer<ServiceManagementServer>();
            using (BaseAPI connection = managementServer.Connection)
            {
                ReadOnlyCollection<ServiceTypeInfo> serviceTypes = ServiceTypeInfoList.Create(managementServer.GetServiceTypes());

                foreach (ServiceTypeInfo kvp in serviceTypes)
                {
                    // The first name match decides everything: a JSSP type is deleted, another
                    // kind throws, and if nothing matches the method does nothing.
                    if (kvp.Name.Equals(systemName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (kvp.Path.StartsWith(endpoint, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The script is deleted first; if that throws, the service type stays
                            // registered.
                            DeleteScript(systemName);
                            // Resources are preserved when the service type is deleted.
                            managementServer.DeleteServiceType(kvp.Guid, preserveResources: true);
                            return;
                        }
                        else
                        {
                            throw new Exception("You cannot delete a non - JSSP service");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the service provider's client.
        /// </summary>
        /// <param name="serviceMarshalling">Server reference passed in from ServiceObjectExecutor</param>
        /// <exception cref="ArgumentNullException">serviceMarshalling</exception>
        internal void Init(IServiceMarshalling serviceMarshalling)
        {
            if (serviceMarshalling == null)
            {
                throw new ArgumentNullException("serviceMarshalling");
            }

            if (_jsspClient == null)
            {
                // Double-checked locking builds the shared client once; an exception leaves it
                // null, so the next instance tries again.
                lock (s_clientLock)
                {
                    if (_jsspClient == null)
                    {
                        IConfigurationManager2 configurationManager = serviceMarshalling.GetConfigurationManager2Context();

                        // When the feature is disabled, every construction through the broker
                        // throws until it is enabled.
                        s_isFeatureEnabled = configurationManager.GetFeatureStatus(FeatureName);
                        if (!s_isFeatureEnabled)
                        {
                            throw new Exception(Properties.Resources.ErrorJsspMustBeEnabled);
                        }

                        var serviceType = configurationManager.GetServiceType(ServiceTypeId);
                        Uri endpoint = new Uri(serviceType.Endpoint);

                        X509Certificate2 clientCertificate = configurationManager.GetClientCertificate();

                        HttpClient client = GetClient(endpoint: endpoint, clientCertificate: clientCertificate);

                        if (s_environmentId == default)
                        {
                            s_environmentId = serviceMarshalling.GetLoadBalancedServerManagerContext().Environment.Guid;
                        }

                        _jsspClient = new JsspClient(httpClient: client, environmentId: s_environmentId);
                    }
                }
            }
        }

        internal HttpClient GetClient(Uri endpoint, X509Certificate2 clientCertificate)
        {
            // Redirects are turned off, so a 3xx reply is not followed and HandleResponse throws
            // on it.
            var client = new HttpClient(
                new WebRequestHandler()
                {
                    AllowAutoRedirect = false,
                    ClientCertificateOptions = ClientCertificateOption.Manual,
                    ClientCertificates =
                    {
                        clientCertificate,
                    },
                });

            client.BaseAddress = new Uri(endpoint.GetLeftPart(UriPartial.Authority));
            // Applies to each request, including script uploads and deletes.
            client.Timeout = TimeSpan.FromSeconds(30.0);

            return client;
        }

        private void IsRequired(string inputName, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new Exception($"{inputName} is a required input.");
            }
        }

        internal void ContainsInvalidChars(string inputName, string value)
        {
            IsRequired(inputName: inputName, value: value);

            // Names appear in URL paths, so "/" would change the route.
            if (value.Contains("/"))
            {
                throw new Exception(string.Format(Resources.ErrorJsspUnsupportedCharsInName, inputName, CultureInfo.InvariantCulture));
            }
        }
    }
}
