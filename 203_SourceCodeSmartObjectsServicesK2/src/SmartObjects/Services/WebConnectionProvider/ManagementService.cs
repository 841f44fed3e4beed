/*
 * Creates or updates a service type that points at an HTTPS web connection endpoint, storing its
 * path as 'webc' followed directly by the base URL. UpsertFromUrl trims and validates the inputs
 * and lists the existing service types through the management server. It updates the first type
 * whose name and path prefix match, and otherwise registers a new one. Init builds the client once
 * per process into static fields under a lock, so all instances share one client and one
 * environment id.
 */
namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Services.WebConnectionProvider
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using SourceCode.Hosting.Client.BaseAPI;
    using SourceCode.Hosting.Server.Interfaces;
    using SourceCode.SmartObjects.Management;
    using SourceCode.SmartObjects.Services.K2Management.SmartObjects.Services.WebConnectionProvider.Models;
    using SourceCode.SmartObjects.Services.Management;

    /// <summary>
    /// Connector for the WebConnection API
    /// </summary>
    public class ManagementService : K2ManagementServer<SmartObjectManagementServer>
    {
        private static readonly object s_clientLock = new object();

        private static Guid s_environmentId;
        /// <summary>
        /// This field is static, so the client built by Init or passed to the internal constructor
        /// serves every instance.
        /// </summary>
        private static IWebConnectionClient _webConnectionClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="SourceCode.SmartObjects.Services.K2Management.SmartObjects.Services.WebConnectionProvider.ManagementService"/> class.
        /// </summary>
        /// <param name="brokerBase">brokerbase reference</param>
        /// <exception cref="ArgumentNullException">brokerBase must not be null</exception>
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
        /// Initializes a new instance of the <see cref="SourceCode.SmartObjects.Services.K2Management.SmartObjects.Services.WebConnectionProvider.ManagementService"/> class.
        /// </summary>
        /// <param name="webConnectionClient">Web Connection HttpClient</param>
        internal ManagementService(IWebConnectionClient webConnectionClient)
            : base(null)
        {
            // Assigning the shared field here means a later Init finds it set and builds nothing.
            _webConnectionClient = webConnectionClient;
        }

        /// <summary>
        /// Create a Web connecter service type, upserting based on the SystemName and BaseUrl for a match
        /// </summary>
        /// <param name="systemName">The name of the source</param>
        /// <param name="baseurl">The url to the web connecter endpoint</param>
        /// <param name="displayName">The display name for the source</param>
        /// <param name="description">Description of the source</param>
        /// <param name="instanceId">Optional instanceId</param>
        /// <returns>The <see cref="WebConnectionProvider"/> service instance id and status</returns>
        public WebConnectionReturn UpsertFromUrl(string systemName, string baseurl, string displayName = null, string description = null, string instanceId = null)
        {
            systemName = systemName?.Trim();
            // Because the value is trimmed first, a name made only of spaces arrives empty and is
            // rejected as missing.
            ValidateSystemName("System name", systemName);

            displayName = displayName?.Trim();

            baseurl = baseurl?.Trim();
            // A blank URL throws inside IsValidAddress; a relative or non-HTTPS URL returns false
            // and is rejected here.
            if (!IsValidAddress(baseurl))
            {
                throw new Exception("Url must start with https:// to be valid.");
            }

            var expectedPath = "webc" + baseurl;

            ServiceManagementServer managementServer = GetBaseAPIServer<ServiceManagementServer>();
            using (BaseAPI connection = managementServer.Connection)
            {
                ReadOnlyCollection<ServiceTypeInfo> serviceTypes = ServiceTypeInfoList.Create(managementServer.GetServiceTypes());

                foreach (ServiceTypeInfo kvp in serviceTypes)
                {
                    // Names match without regard to case and paths match by prefix, so a stored
                    // path that extends expectedPath counts as the same source.
                    if (kvp.Name.Equals(systemName, StringComparison.InvariantCultureIgnoreCase) &&
                        kvp.Path.StartsWith(expectedPath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The trimmed input replaces the stored name, so a stored 'Orders' matched
                        // by 'orders' is renamed to 'orders'. A blank display name or an empty
                        // description keeps the stored value, while a description of only spaces
                        // replaces it.
                        managementServer.UpdateServiceType(kvp.Guid, systemName, string.IsNullOrWhiteSpace(displayName) ? kvp.DisplayName : displayName, string.IsNullOrEmpty(description) ? kvp.Description : description, expectedPath, expectedPath);
                        return new WebConnectionReturn { ServiceTypeGuid = kvp.Guid, Status = Status.Updated.ToString() };
                    }
                }

                // A display name is optional when updating but required before a new type is
                // registered.
                if (string.IsNullOrWhiteSpace(displayName))
                {
                    throw new Exception("Display name is required when creating a Service Type.");
                }

                var serviceTypeGuid = Guid.NewGuid();
                managementServer.RegisterServiceType(serviceTypeGuid, systemName, displayName, description, expectedPath, expectedPath);

                return new WebConnectionReturn { ServiceTypeGuid = serviceTypeGuid, Status = Status.Created.ToString() };
            }
        }

        /// <summary>
        /// Initialization.
        /// </summary>
        /// <param name="serviceMarshalling">Server reference passed in from ServiceObjectExecutor</param>
        /// <exception cref="ArgumentNullException">if serviceMarshalling was null</exception>
        internal void Init(IServiceMarshalling serviceMarshalling)
        {
            if (serviceMarshalling == null)
            {
                throw new ArgumentNullException("serviceMarshalling");
            }

            // The unlocked check skips the lock once the client exists. The second check inside
            // the lock stops two racing threads from both creating a client.
            if (_webConnectionClient is null)
            {
                lock (s_clientLock)
                {
                    if (_webConnectionClient is null)
                    {
                        IConfigurationManager2 configurationManager = serviceMarshalling.GetConfigurationManager2Context();

                        System.Security.Cryptography.X509Certificates.X509Certificate2 clientCertificate = configurationManager.GetClientCertificate();

                        // The environment id is fetched only while it is still unset, and every
                        // later Init reuses it.
                        if (s_environmentId == default)
                        {
                            s_environmentId = serviceMarshalling.GetLoadBalancedServerManagerContext().Environment.Guid;
                        }

                        // WebConnectionClient refuses Guid.Empty, so an empty environment Guid
                        // makes Init throw and leaves the client unset for the next attempt.
                        _webConnectionClient = new WebConnectionClient(s_environmentId);
                    }
                }
            }
        }

        internal void ValidateSystemName(string inputName, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new Exception($"{inputName} is a required input.");
            }

            // '/' is the only character refused; any other non-blank name passes.
            if (value.Contains("/"))
            {
                throw new Exception(string.Format(Properties.Resources.ErrorJsspUnsupportedCharsInName, inputName, CultureInfo.InvariantCulture));
            }
        }

        internal bool IsValidAddress(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new Exception("You must include a valid URL when creating a Web Connector.");
            }

            // Returns true only for an absolute URI with the https scheme. A relative string fails
            // TryCreate, and an http URL fails the scheme check.
            return Uri.TryCreate(uriString: url, uriKind: UriKind.Absolute, out Uri result) && result.Scheme == Uri.UriSchemeHttps;
        }
    }
}
