/*
 * Deploys a connector in four steps: it reads the JSON definition, downloads the script the
 * definition points to, uploads that script to the script service, then registers or updates a
 * matching service type on the management server. The HTTP clients and the server reference are
 * static fields shared by all instances. The first public construction builds the clients once
 * under a lock, and every construction overwrites the server reference. The internal constructor
 * runs the public one first and then replaces both clients, so injected clients win.
 */
namespace SourceCode.SmartObjects.Runtime.Connector
{
    using System;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using Hosting.Server.Interfaces;
    using Interfaces;
    using Interfaces.Logging;
    using Models;
    using Extensions;
    using Helpers;
    using Newtonsoft.Json;
    using ServiceBrokerStore;
    using Clients;
    using Polly;

    class ConnectorService : IConnectorService
    {
        /// <summary>
        /// Only used to look up the service type whose configured endpoint supplies the script
        /// service's base address.
        /// </summary>
        private const string ServiceTypeId = "cbd458cf-c335-4a9a-831c-c139f9767225";

        private static readonly System.Xml.Linq.XName s_ServiceType = "servicetype";
        /// <summary>
        /// Because this field is static, the most recently constructed instance decides which
        /// server every instance registers with.
        /// </summary>
        private static ISupportConnectorDeployment s_Server;
        private static IGenericAppsClient s_GenericAppsClient;
        private static IJsspClient s_JsspClient;
        private static readonly object s_LockObj = new object();

        #region Constructors

        ConnectorService()
        {
        }

        internal ConnectorService(IServiceMarshalling serviceMarshalling, ISupportConnectorDeployment smartObjectManagementServer,
            IGenericAppsClient genericAppsClient, IJsspClient jsspClient)
            : this(serviceMarshalling, smartObjectManagementServer)
        {
            s_GenericAppsClient = genericAppsClient;
            s_JsspClient = jsspClient;
        }

        public ConnectorService(IServiceMarshalling serviceMarshalling, ISupportConnectorDeployment smartObjectManagementServer)
        {
            string method = $"{nameof(ConnectorService)}()";
            method.MethodStart();

            if (serviceMarshalling == null)
                throw new ArgumentNullException(nameof(serviceMarshalling));

            if (smartObjectManagementServer == null)
                throw new ArgumentNullException(nameof(smartObjectManagementServer));

            s_Server = smartObjectManagementServer;

            // Double-checked locking builds the clients once per process; after the first
            // construction the outer check skips the lock.
            if (s_GenericAppsClient == null)
            {
                lock (s_LockObj)
                {
                    if (s_GenericAppsClient == null)
                    {
                        method.MethodInfo($"Initializing {nameof(ConnectorService)}...");

                        // One policy instance is shared by both clients. The timeout wraps the
                        // retries, so the 2-second limit covers all attempts together with the
                        // 1-second waits between them.
                        var policy = HttpHelpers.BuildPolicy(3, 1, 2);

                        var configurationManager = serviceMarshalling.GetConfigurationManager2Context();

                        // This client gets no base address, so GetContentAsync needs absolute
                        // URLs.
                        var genericAppsClient = new GenericAppsClient(
                            HttpHelpers.GetClient(configurationManager.GetClientCertificate()), policy);

                        var clientCertificate = configurationManager.GetClientCertificate();
                        var environmentId = serviceMarshalling.GetLoadBalancedServerManagerContext().Environment.Guid;
                        // GetClient keeps only the scheme and authority of this endpoint, and
                        // JsspClient appends its own api paths to that.
                        var endpoint = new Uri(configurationManager.GetServiceType(ServiceTypeId).Endpoint);

                        s_JsspClient = new JsspClient(HttpHelpers.GetClient(clientCertificate, endpoint), environmentId, policy);
                        // Assigned last because it is the flag the checks test. Setting it before
                        // s_JsspClient would let another constructor skip initialization while the
                        // JSSP client is still null.
                        s_GenericAppsClient = genericAppsClient;
                    }
                }
            }

            method.MethodComplete();
        }

        #endregion

        #region Public Method

        public async Task<DeployResult> DeployConnectorAsync(string connectorDefinition, Guid itemId, CancellationToken cancellationToken)
        {
            string method = $"{nameof(DeployConnectorAsync)}()";
            method.MethodStart();

            if (string.IsNullOrWhiteSpace(connectorDefinition))
                throw new ArgumentNullException(nameof(connectorDefinition));

            if (itemId == Guid.Empty)
                throw new ArgumentNullException(nameof(itemId));

            try
            {
                // ConnectorItem is a struct, so a definition without an Id deserializes to
                // Guid.Empty, which the next check reports as a Failure result instead of
                // throwing.
                var connectorItem = JsonConvert.DeserializeObject<ConnectorItem>(connectorDefinition);
                
                if (connectorItem.Id == Guid.Empty)
                {
                    return DeployResult.Failure($"Invalid Connector {nameof(connectorItem.Id)}: {connectorItem.Id}");
                }

                // Resources is also a struct, so a definition without resources gives a null
                // Definition here rather than a NullReferenceException.
                var definitionResourcesUrl = connectorItem.Resources.Definition;
                var fileContent = await s_GenericAppsClient.GetContentAsync(definitionResourcesUrl, cancellationToken).ConfigureAwait(false);

                var result = await CreateOrUpdateServiceTypeAsync(itemId, connectorItem, fileContent, cancellationToken)
                    .ConfigureAwait(false);

                // Only Error maps to failure; Created and Updated both count as success.
                if (result.Status == Status.Error)
                {
                    var message = $"Failed to deploy {connectorItem.Name} connector";
                    method.MethodInfo(message);
                    return DeployResult.Failure(message);
                }

                method.MethodComplete();

                return DeployResult.Success();
            }
            catch (Exception ex)
            {
                method.MethodError(ex);
                throw;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Uploads the script with PUT under the connector id, then looks for an existing service
        /// type to update, and creates one under itemGuid if none matches. A match needs the name
        /// to equal the connector id, ignoring case, and the assembly location to start with the
        /// script service's base address. A same-named type that points elsewhere is left alone,
        /// and a new one is created.
        /// </summary>
        private async Task<ScriptDetails> CreateOrUpdateServiceTypeAsync(Guid itemGuid, ConnectorItem connectorItem,
            string fileContent, CancellationToken cancellationToken)
        {
            nameof(CreateOrUpdateServiceTypeAsync).MethodStart();

            var jsspScriptId = await s_JsspClient.SendScript(HttpMethod.Put, connectorItem.Id.ToString(), fileContent, cancellationToken)
                .ConfigureAwait(false);

            // SendScript throws on HTTP failure or an unparsable body; this branch only handles a
            // server that returns the empty GUID.
            if (jsspScriptId == Guid.Empty)
            {
                return new ScriptDetails
                {
                    Status = Status.Error
                };
            }

            var baseAddress = s_JsspClient.BaseAddress.ToString();
            var servicesUrlString = s_JsspClient.GetServicesUriBuilderForScript(jsspScriptId).ToString();

            foreach (var serviceType in s_Server.GetServiceTypesList())
            {
                if (serviceType.Name.Equals(connectorItem.Id.ToString(), StringComparison.InvariantCultureIgnoreCase)
                    && serviceType.AssemblyLocation.StartsWith(baseAddress, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Keeping the existing type's Guid makes the update replace that registration
                    // in place; the first match wins.
                    return UpsertServiceType(jsspScriptId, serviceType.Guid, connectorItem, servicesUrlString, InstallAction.Update);
                }
            }

            return UpsertServiceType(jsspScriptId, itemGuid, connectorItem, servicesUrlString, InstallAction.Create);
        }

        /// <summary>
        /// Builds the XML and calls the server. Status starts as Error and remains Error only for
        /// an action value outside Create and Update.
        /// </summary>
        private ScriptDetails UpsertServiceType(Guid scriptId, Guid serviceTypeGuid, ConnectorItem connectorItem, string servicesUrlString,
            InstallAction action)
        {
            var method = $"{nameof(UpsertServiceType)}({scriptId}, {serviceTypeGuid}, {connectorItem}, {servicesUrlString}, {action})";
            method.MethodStart();

            var details = new ScriptDetails
            {
                ScriptId = scriptId,
                ServiceTypeGuid = serviceTypeGuid,
                Status = Status.Error
            };

            var serviceType = CreateServiceTypeXml(serviceTypeGuid, connectorItem, servicesUrlString);

            switch (action)
            {
                case InstallAction.Create:
                    s_Server.RegisterServiceType(serviceTypeGuid, serviceType);
                    details.Status = Status.Created;
                    break;
                case InstallAction.Update:
                    s_Server.UpdateServiceType(serviceTypeGuid, serviceType);
                    details.Status = Status.Updated;
                    break;
            }

            method.MethodComplete();

            return details;
        }

        /// <summary>
        /// Produces one line of XML: a servicetype element whose name is the connector id and whose
        /// guid is serviceTypeId. Inside it, metadata/display holds the display name and
        /// description. The config/assembly element has path and class attributes that both hold
        /// the services URL.
        /// </summary>
        private string CreateServiceTypeXml(Guid serviceTypeId, ConnectorItem connectorItem, string path)
        {
            var doc = new System.Xml.Linq.XDocument(
                new System.Xml.Linq.XElement(s_ServiceType,
                    new System.Xml.Linq.XAttribute("name", connectorItem.Id),
                    new System.Xml.Linq.XAttribute("guid", serviceTypeId),
                    new System.Xml.Linq.XElement("metadata",
                        new System.Xml.Linq.XElement("display",
                            new System.Xml.Linq.XElement("displayname", connectorItem.Name),
                            new System.Xml.Linq.XElement("description", connectorItem.Description))),
                    new System.Xml.Linq.XElement("config",
                        new System.Xml.Linq.XElement("assembly",
                            new System.Xml.Linq.XAttribute("path", path),
                            new System.Xml.Linq.XAttribute("class", path)
                            ))));

            return doc.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
        }
        #endregion
    }
}
