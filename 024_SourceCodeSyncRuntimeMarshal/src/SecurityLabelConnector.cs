/*
 * Applies security label changes by handing them to a storage repository method chosen by the
 * label provider's type. Init must run before anything else. It keeps the marshalling objects,
 * gets the security manager and logger, and builds the repository from the environment Guid and a
 * configured connection string, unless a repository was already supplied through the internal
 * constructor. ApplySecurityLabelChanges looks up the provider type by class name and parses it
 * into the ProviderType enum. For AzureAD and MSGraph labels it passes GetAadTenantId as a
 * callback, and for SharePoint labels it passes the group provider init values from
 * GetSPGroupProviders. The logger is optional, and every logging call skips silently when it is
 * null.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Security.OAuth;
using SourceCode.Sync.Enums;
using SourceCode.Sync.RuntimeMarshal.Properties;
using SourceCode.Sync.Storage.Sql.Interfaces;
using SourceCode.Sync.Storage.Sql.Repositories;

namespace SourceCode.Sync.RuntimeMarshal
{
    [SourceCode.Hosting.Server.Interfaces.ServiceInterfaceType(typeof(SourceCode.Hosting.Server.Interfaces.ISecurityLabelConnector))]
    public class SecurityLabelConnector : IHostableService, ISecurityLabelConnector
    {
        /// <summary>
        /// Used as the source name for every log message, so entries carry the class's full type
        /// name.
        /// </summary>
        internal static readonly string LoggerMessageSource = typeof(SecurityLabelConnector).FullName;
        /// <summary>
        /// Key of the connection strings entry that Init reads when it creates the repository.
        /// </summary>
        internal const string DBConnectionName = "HostServerDB";
        private ISecurityManager _securityManager;
        private IServiceMarshalling _serviceMarshalling;
        private IServerMarshaling _serverMarshaling;
        private ILogger _logger;

        public SecurityLabelConnector()
        {
        }

        /// <summary>
        /// Because Init only creates a repository when the property is still null, one supplied
        /// here survives Init.
        /// </summary>
        internal SecurityLabelConnector(ISyncEngineSecurityLabelRepository syncEngineSecurityLabelRepository)
        {
            if (syncEngineSecurityLabelRepository == null)
            {
                throw new ArgumentNullException("syncEngineSecurityLabelRepository");
            }

            SyncEngineSecurityLabelRepository = syncEngineSecurityLabelRepository;
        }

        internal ISyncEngineSecurityLabelRepository SyncEngineSecurityLabelRepository
        {
            get; private set;
        }
        
        /// <summary>
        /// The disable flag goes unchanged to whichever repository method is chosen.
        /// </summary>
        public void ApplySecurityLabelChanges(string securityLabelName, string providerClassName, string providerInstanceName, string initXmlValue, bool disable = false)
        {
            var methodName = "ApplySecurityLabelChanges";

            try
            {
                _logger?.LogInfoMessage(LoggerMessageSource, string.Format(CultureInfo.CurrentCulture, Resources.logger_MethodExecutionStart, methodName));

                if (string.IsNullOrWhiteSpace(securityLabelName))
                {
                    throw new ArgumentNullException("securityLabelName");
                }

                if (string.IsNullOrWhiteSpace(providerClassName))
                {
                    throw new ArgumentNullException("providerClassName");
                }

                // A null result means the class name is unknown. That case only logs a warning and
                // processes nothing, without throwing.
                var providerType = SyncEngineSecurityLabelRepository.GetProviderType(providerClassName);

                if (providerType != null)
                {
                    _logger?.LogInfoMessage(LoggerMessageSource, string.Format(CultureInfo.CurrentCulture, Resources.logger_MethodExecutionProcessLabel, methodName, providerType.Type));

                    // Enum.Parse is case-sensitive here and throws ArgumentException for a name
                    // with no matching member. That exception reaches the catch block, is logged
                    // and is rethrown. A parsed value with no case below is ignored.
                    switch ((Enums.ProviderType)Enum.Parse(typeof(Enums.ProviderType), providerType.Type))
                    {
                        case Enums.ProviderType.AzureAD:
                            // The method group is passed as a delegate, so the repository resolves
                            // tenant ids through the OAuth service only when it needs them.
                            SyncEngineSecurityLabelRepository.ProcessAadProvider(securityLabelName, initXmlValue, GetAadTenantId, disable);
                            break;
                        case Enums.ProviderType.MSGraph:
                            SyncEngineSecurityLabelRepository.ProcessMSGraphProvider(securityLabelName, initXmlValue, GetAadTenantId, disable);
                            break;
                        case Enums.ProviderType.SharePoint:
                            // A non-empty providerInstanceName limits processing to that one group
                            // provider. Null or empty takes every group provider on the label.
                            SyncEngineSecurityLabelRepository.ProcessSharePointProvider(securityLabelName, GetSPGroupProviders(securityLabelName, providerInstanceName), disable);
                            break;
                        case Enums.ProviderType.Legacy:
#pragma warning disable 618
                            SyncEngineSecurityLabelRepository.ProcessLegacyProvider(securityLabelName, initXmlValue, disable);
#pragma warning restore 618
                            break;
                    }
                }
                else
                {
                    _logger?.LogWarningMessage(LoggerMessageSource, string.Format(CultureInfo.CurrentCulture, Resources.logger_MethodExecutionProviderTypeNull, methodName, providerClassName));
                }

            }
            catch (Exception ex)
            {
                _logger?.LogErrorMessage(LoggerMessageSource, string.Format(CultureInfo.CurrentCulture, Resources.logger_MethodExecutionError, methodName, ex.Message));
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
            finally
            {
                // Runs on success and failure alike, so every start message is paired with a stop
                // message.
                _logger?.LogInfoMessage(LoggerMessageSource, string.Format(CultureInfo.CurrentCulture, Resources.logger_MethodExecutionStop, methodName));
            }
        }

        /// <summary>
        /// Returns null when the value is not a Guid, when no OAuth service is hosted, or when the
        /// resource has no "entity_id" token value. It depends on Init having set
        /// _serviceMarshalling.
        /// </summary>
        internal string GetAadTenantId(string oAuthResourceIdValue)
        {
            Guid resourceId;

            if (Guid.TryParse(oAuthResourceIdValue, out resourceId))
            {
                var oauthService = (IOAuthService)_serviceMarshalling.GetHostedService(typeof(IOAuthService));
                if (oauthService != null)
                {
                    var oAuthResource = oauthService.GetOAuthResource(resourceId);
                    if (oAuthResource.TokenValues.ContainsKey("entity_id"))
                    {
                        return oAuthResource.TokenValues["entity_id"].Value;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds one pair per group provider: the provider name, and its "Init" item read through
        /// the security manager. A null provider list from the security manager gives an empty
        /// result.
        /// </summary>
        internal IEnumerable<KeyValuePair<string, string>> GetSPGroupProviders(string securityLabelName, string groupProviderName)
        {
            var data = new List<KeyValuePair<string, string>>();

            var groupProviders = string.IsNullOrEmpty(groupProviderName)
                                     ? _securityManager.GetLabelGroupProviders(securityLabelName)
                                     : new List<string> { groupProviderName };

            if (groupProviders != null)
            {
                foreach (var groupProvider in groupProviders)
                {
                    // A null item stays null in the pair, while a non-string item makes the cast
                    // throw.
                    var xmlValue = (string)_securityManager.GetGroupProviderItem(securityLabelName, groupProvider, "Init");
                    data.Add(new KeyValuePair<string, string>(groupProvider, xmlValue));
                }
            }

            return data;
        }

        [ExcludeFromCodeCoverage]
        public void SetSessionManager(ISessionManager SessionManager)
        {
            // Do nothing, this hostable service does not use any user session related features
        }

        [ExcludeFromCodeCoverage]
        public event ServiceEvent serviceEvent
        {
            add { /* Do nothing, this hostable service does not use events */ }
            remove { /* Do nothing, this hostable service does not use events */ }
        }

        /// <summary>
        /// Must be called before ApplySecurityLabelChanges or the helper methods, since they all
        /// use the state set here.
        /// </summary>
        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            if (serviceMarshalling == null)
            {
                throw new ArgumentNullException("serviceMarshalling");
            }

            if (serverMarshaling == null)
            {
                throw new ArgumentNullException("serverMarshaling");
            }

            _serviceMarshalling = serviceMarshalling;
            _serverMarshaling = serverMarshaling;
            // GetSPGroupProviders reads label data through this security manager.
            _securityManager = _serverMarshaling.GetSecurityManagerContext();

            // Stays null when no logger is hosted, which is why all logging calls use the
            // null-conditional operator.
            _logger = (ILogger)serviceMarshalling?.GetHostedService(typeof(ILogger));

            if (SyncEngineSecurityLabelRepository == null)
            {
                // When the HostServerDB entry is missing, the indexer returns null and the
                // repository receives a null connection string.
                SyncEngineSecurityLabelRepository = new SyncEngineSecurityLabelRepository(
                    serviceMarshalling.GetLoadBalancedServerManagerContext().Environment.Guid,
                    ConfigurationManager.ConnectionStrings[DBConnectionName]?.ConnectionString);
            }
        }

        /// <summary>
        /// Nothing is released here, so the state set by Init remains after unloading.
        /// </summary>
        public void Unload()
        {
        }
    }
}
