using SourceCode.Powershell.GatewayMicro.Net.Badger;
using SourceCode.Sync.Interfaces;
using SourceCode.Sync.Runtime.Cloud.Configuration;
using SourceCode.Sync.Runtime.Cloud.Interfaces;
using SourceCode.Sync.Runtime.Cloud.Logging;
using SourceCode.Sync.Runtime.Interfaces;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.Sync.Runtime.Cloud
{
    /// <summary>
    /// Client for the cloud gateway that records provider instances and settings locally before
    /// forwarding configuration and sync requests.
    /// </summary>
    internal class SyncMicroClient : ICloudIdentityService, ISyncClient, IDisposable
    {
        #region Const and Fields

        internal const string BadgerDBConnectionName = "BadgerDB";
        private readonly Guid _environmentId;
        private readonly Lazy<IIdentityGatewayClient> _client;
        private readonly ICloudIdentityLogger _logger;
        private readonly ISyncRepository _syncRepository;
        private bool disposedValue;

        #endregion Const and Fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncMicroClient"/> class.
        /// </summary>
        /// <param name="environmentId">The environment identifier.</param>
        /// <param name="syncRepository">The sync repository</param>
        public SyncMicroClient(Guid environmentId, ISyncRepository syncRepository)
            : this(environmentId, CloudIdentityLogger.Default, syncRepository)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncMicroClient"/> class using the logger.
        /// </summary>
        /// <param name="environmentId">The environment identifier.</param>
        /// <param name="logger">The logger to be used by the micro client.</param>
        /// <param name="syncRepository">The <see cref="ISyncRepository"/>.</param>
        [ExcludeFromCodeCoverage]
        internal SyncMicroClient(Guid environmentId, ICloudIdentityLogger logger, ISyncRepository syncRepository)
            : this(environmentId, logger, new ConfigProvider(logger, environmentId), syncRepository)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncMicroClient"/> class using the logger and configuration.
        /// </summary>
        /// <param name="environmentId">The environment identifier.</param>
        /// <param name="logger">The logger to be used by the micro client.</param>
        /// <param name="configProvider">Config provider used to get cached configuration.</param>
        /// <param name="syncRepository">The <see cref="ISyncRepository"/>.</param>
        [ExcludeFromCodeCoverage]
        internal SyncMicroClient(Guid environmentId, ICloudIdentityLogger logger, IConfigProvider configProvider, ISyncRepository syncRepository)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            if (configProvider == null)
            {
                throw new ArgumentNullException(nameof(configProvider));
            }

            if (syncRepository == null)
            {
                throw new ArgumentNullException(nameof(syncRepository));
            }

            _environmentId = environmentId;
            _logger = logger;

            // The gateway client is created on first use, so a missing configuration surfaces on
            // the first call rather than at construction.
            _client = new Lazy<IIdentityGatewayClient>(() =>
            {
                ConfigurationResponse config = configProvider.GetConfiguration();

                if (config == null)
                {
                    throw new InvalidOperationException(Properties.Resources.error_EnvironmentNotConfigured);
                }

                return new GatewayClient(config);
            });

            _syncRepository = syncRepository;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncMicroClient"/> class using the logger and configuration.
        /// </summary>
        /// <param name="environmentId">The environment identifier.</param>
        /// <param name="logger">The logger to be used by the micro client.</param>
        /// <param name="client">The client is used to communicate with cloud relay</param>
        /// <param name="syncRepository">The <see cref="ISyncRepository"/>.</param>
        internal SyncMicroClient(Guid environmentId, ICloudIdentityLogger logger, IIdentityGatewayClient client, ISyncRepository syncRepository)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            if (syncRepository == null)
            {
                throw new ArgumentNullException(nameof(syncRepository));
            }

            _environmentId = environmentId;
            _logger = logger;
            // Wraps the supplied client so both constructors expose it through the same lazy
            // field.
            _client = new Lazy<IIdentityGatewayClient>(() => client);
            _syncRepository = syncRepository;
        }

        #endregion Constructor

        internal IIdentityGatewayClient Client => _client.Value;

        #region IIdentityService Implementations

        /// <summary>
        /// Gets the AzureAD provider configuration using provider name.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <returns>Azure AD provider configuration.</returns>
        public GetAadProviderConfigResponse GetAzureAdProviderConfig(string providerName)
        {
            return ExecuteMethod(() =>
            {
                if (string.IsNullOrEmpty(providerName))
                {
                    throw new ArgumentNullException(nameof(providerName));
                }

                return Client.GetAzureAdProviderConfig(_environmentId, providerName);
            });
        }

        /// <summary>
        /// Gets the SharePoint Online provider configuration using provider name.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <returns>SharePoint Online provider configuration.</returns>
        public GetSpoProviderConfigResponse GetSharePointOnlineProviderConfig(string providerName)
        {
            return ExecuteMethod(() =>
            {
                if (string.IsNullOrEmpty(providerName))
                {
                    throw new ArgumentNullException(nameof(providerName));
                }

                return Client.GetSharePointOnlineProviderConfig(_environmentId, providerName);
            });
        }

        /// <summary>
        /// Gets list of provider names using environment id
        /// </summary>
        /// <returns>List of provider configuration.</returns>
        public IList<ListProviderConfigurationResponse> ListProviderConfiguration()
        {
            return ExecuteMethod(() =>
            {
                return Client.ListProviderConfiguration(_environmentId);
            });
        }

        /// <summary>
        /// Configures the AzureAD provider configuration.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <param name="tenantId">The tenant identifier.</param>
        public void ConfigureAzureAdProvider(string providerName, Guid tenantId)
        {
            ExecuteMethod(() =>
            {
                if (string.IsNullOrEmpty(providerName))
                {
                    throw new ArgumentNullException(nameof(providerName));
                }

                if (tenantId == Guid.Empty)
                {
                    throw new ArgumentNullException(nameof(tenantId));
                }

                // Nothing is done when the name cannot be mapped, so the call silently succeeds.
                if (TryParse(providerName, ProviderType.Aad, out string microProviderName, out string providerInstanceName))
                {
                    EnsureProviderInstance(microProviderName, providerInstanceName);

                    // Format D gives the hyphenated form without braces, for example
                    // 00000000-0000-0000-0000-000000000000.
                    string tenantIdText = tenantId.ToString("D");

                    // If the runtime config entry exists, these will be overwritten by the streaming code
                    _ = _syncRepository.SetProviderInstanceRuntimeConfigEntry(microProviderName, providerInstanceName, "aad.tenantDomain", tenantIdText);

                    // Local entries are written before the gateway call, so a gateway failure
                    // leaves them in place.
                    Client.ConfigureAzureAdProvider(_environmentId, providerName, tenantId);

                    SqlConnectionStringBuilder connectionString = new SqlConnectionStringBuilder(GetConnectionString(BadgerDBConnectionName));
                    // The gateway gets explicit SQL credentials, so a connection string without a
                    // user and password is rejected before sending.
                    if (string.IsNullOrWhiteSpace(connectionString.UserID) || string.IsNullOrWhiteSpace(connectionString.Password))
                    {
                        throw new ArgumentException(Properties.Resources.error_DatabaseConfiguration);
                    }

                    Client.ConfigureProviderDatabase(_environmentId, providerName, connectionString.DataSource, connectionString.InitialCatalog, connectionString.UserID, connectionString.Password, ProviderType.Aad);
                }
            });
        }

        public void ConfigureSharePointOnlineProvider(string providerName, string siteUrl, Guid tenantId, string resourceId)
        {
            ExecuteMethod(() =>
            {
                if (string.IsNullOrEmpty(providerName))
                {
                    throw new ArgumentNullException(nameof(providerName));
                }

                if (string.IsNullOrEmpty(siteUrl))
                {
                    throw new ArgumentNullException(nameof(siteUrl));
                }

                if (tenantId == Guid.Empty)
                {
                    throw new ArgumentNullException(nameof(tenantId));
                }

                if (string.IsNullOrEmpty(resourceId))
                {
                    throw new ArgumentNullException(nameof(resourceId));
                }

                if (TryParse(providerName, ProviderType.Spo, out string microProviderName, out string providerInstanceName))
                {
                    // Here the instance is keyed by the literal provider name SP and the full
                    // provider name, not by the parsed names used for the runtime entries below.
                    EnsureProviderInstance("SP", providerName);

                    string tenantIdText = tenantId.ToString("D");

                    // If the runtime config entry exists, these will be overwritten by the streaming code
                    _ = _syncRepository.SetProviderInstanceRuntimeConfigEntry(microProviderName, providerInstanceName, "spo.siteUrl", siteUrl);
                    _ = _syncRepository.SetProviderInstanceRuntimeConfigEntry(microProviderName, providerInstanceName, "spo.tenantId", tenantIdText);
                    _ = _syncRepository.SetProviderInstanceRuntimeConfigEntry(microProviderName, providerInstanceName, "spo.resourceId", resourceId);

                    Client.ConfigureSharePointOnlineProvider(_environmentId, providerName, siteUrl, tenantId, resourceId);

                    SqlConnectionStringBuilder connectionString = new SqlConnectionStringBuilder(GetConnectionString(BadgerDBConnectionName));

                    if (string.IsNullOrWhiteSpace(connectionString.UserID) || string.IsNullOrWhiteSpace(connectionString.Password))
                    {
                        throw new ArgumentException(Properties.Resources.error_DatabaseConfiguration);
                    }

                    Client.ConfigureProviderDatabase(_environmentId, providerName, connectionString.DataSource, connectionString.InitialCatalog, connectionString.UserID, connectionString.Password, ProviderType.Spo);
                }
            });
        }

        public void ConfigureProviderSchedule(string providerName, TimeSpan period, bool enabled, ProviderType providerType)
        {
            ExecuteMethod(() =>
            {
                if (string.IsNullOrEmpty(providerName))
                {
                    throw new ArgumentNullException(nameof(providerName));
                }

                if (TryParse(providerName, providerType, out string microProviderName, out string providerInstanceName))
                {
                    // The local instance status and schedule are updated before the gateway is
                    // told about the schedule.
                    EnsureProviderInstanceSchedule(microProviderName, providerInstanceName, period, enabled);
                    Client.ConfigureProviderSchedule(_environmentId, providerName, period, enabled, providerType);
                }
            });
        }

        /// <summary>
        /// Gets the synchronize audit history
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <param name="providerType">Type of the provider.</param>
        /// <returns>List of audit history.</returns>
        public IList<GetSyncProgressResponse> GetSyncAudit(string providerName, ProviderType providerType)
        {
            return ExecuteMethod(() =>
            {
                if (string.IsNullOrEmpty(providerName))
                {
                    throw new ArgumentNullException(nameof(providerName));
                }

                return Client.GetSyncAudit(_environmentId, providerName, providerType);
            });
        }

        /// <summary>
        /// Starts the synchronize.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <param name="providerType">Type of the provider.</param>
        /// <param name="skipDeleted">True will skip deleted users and group otherwise return empty string.</param>
        public void StartSync(string providerName, ProviderType providerType, bool skipDeleted)
        {
            ExecuteMethod(() =>
            {
                Client.StartProviderSync(_environmentId, providerName, providerType, skipDeleted);
            });
        }

        /// <summary>
        /// This method checks if a connection can be established with Azure AD service
        /// </summary>
        /// <returns>true on success and false on failure.</returns>
        public bool CheckConnectivity()
        {
            return ExecuteMethod(() =>
            {
                return Client.CheckConnectivity(_environmentId);
            });
        }

        /// <summary>
        /// Starts the sync asynchronous.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <param name="providerInstanceName">Name of the provider instance.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>An async task to wrap the executiong</returns>
        public async Task StartSyncAsync(string providerName, string providerInstanceName, bool skipDeleted, CancellationToken cancellationToken)
        {
            // Only AAD and SharePoint names map to a provider type; anything else ends in
            // NotSupportedException.
            if (TryParse(providerName, providerInstanceName, out string microProviderName, out ProviderType providerType))
            {
                // Runs the synchronous call on the thread pool; the cancellation token is not
                // passed on.
                await Task.Run(() => StartSync(microProviderName, providerType, skipDeleted));
                return;
            }

            throw new NotSupportedException(string.Format(Properties.Resources.error_BadgerSyncService_NotSupportedProvider, providerName, $"'{string.Join("', '", new[] { "aad", "spo" })}'"));
        }

        #endregion IIdentityService Implementations

        #region private methods

        /// <summary>
        /// Adapts an action to the generic overload so every call is logged the same way;
        /// CallerMemberName records the public method's name.
        /// </summary>
        private void ExecuteMethod(Action methodAction, [CallerMemberName] string methodName = "")
        {
            ExecuteMethod(() =>
            {
                methodAction();
                return 0;
            }, methodName: methodName);
        }

        private T ExecuteMethod<T>(Func<T> methodFunc, [CallerMemberName] string methodName = "")
        {
            try
            {
                _logger.ExecuteStart(_environmentId, methodName);

                // Exceptions are logged with the environment and rethrown unchanged; the stop
                // entry is written on every path.
                return methodFunc.Invoke();
            }
            catch (Exception e)
            {
                _logger.ExecuteError(_environmentId, e);
                throw;
            }
            finally
            {
                _logger.ExecuteStop(_environmentId);
            }
        }

        internal static string GetConnectionString(string name)
        {
            ConnectionStringSettings connectionStringSettings = ConfigurationManager.ConnectionStrings[name];

            // A missing entry and a blank value raise different exceptions.
            if (connectionStringSettings == null)
            {
                throw new ConfigurationErrorsException(Properties.Resources.error_ConnectionStringNotFound);
            }

            if (string.IsNullOrWhiteSpace(connectionStringSettings.ConnectionString))
            {
                throw new ArgumentNullException(Properties.Resources.error_DatabaseConfiguration);
            }

            return connectionStringSettings.ConnectionString;
        }

        internal void EnsureProviderInstance(string providerName, string providerInstanceName)
        {
            int maxLen = providerInstanceName.Length;
            // Looks up the name cut to 50 characters first, for example a 60-character name is
            // searched by its first 50, then by the full name, and only adds an instance when
            // neither exists.
            IProviderInstance instance = _syncRepository.GetProviderInstance(providerName, providerInstanceName.Substring(0, maxLen <= 50 ? maxLen : 50));

            if (instance == null)
            {
                instance = _syncRepository.GetProviderInstance(providerName, providerInstanceName);
            }

            if (instance == null)
            {
                instance = _syncRepository.AddProviderInstance(providerName, providerInstanceName, false);
            }
        }

        /// <summary>
        /// Updates the ProvierInstance and ScheduleConfiguration upon ConfigureAzureAdProvider or ConfigureSharePointOnlineProvider.
        /// </summary>
        /// <param name="providerName">The providerName/instance derived from applicable ConfigureAzureAdProvider or ConfigureSharePointOnlineProvider.</param>
        /// <param name="providerInstanceName">The microProviderName derived from applicable ConfigureAzureAdProvider or ConfigureSharePointOnlineProvider.</param>
        /// <param name="period">TimeSpan -> Convert to Minutes in order to update.</param>
        /// <param name="enabled">Schedule enabled? true/false.</param>
        internal void EnsureProviderInstanceSchedule(string providerName, string providerInstanceName, TimeSpan period, bool enabled)
        {
            EnsureProviderInstance(providerName, providerInstanceName);
            _syncRepository.UpdateProviderInstanceStatus(providerName, providerInstanceName, enabled);
            ((ISchedulerRepository)_syncRepository).UpdateProviderInstanceSchedule(providerName, providerInstanceName, (int)period.TotalMinutes);
        }

        /// <summary>
        /// Tries the parse the synchronize service provider names for micro gateway services.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <param name="providerInstanceName">Name of the provider instance.</param>
        /// <param name="microProviderName">Name of the micro provider.</param>
        /// <param name="microProviderType">Type of the micro provider.</param>
        /// <returns>bool flag if converted.</returns>
        internal static bool TryParse(string providerName, string providerInstanceName, out string microProviderName, out ProviderType microProviderType)
        {
            bool converted = false;
            microProviderName = string.Empty;
            microProviderType = ProviderType.Unknown;

            if (Constants.AAD.ProviderTypeNames.Any(x => x.Equals(providerName, StringComparison.OrdinalIgnoreCase)))
            {
                // An empty AAD instance name maps to the default name aad.
                microProviderName = string.IsNullOrEmpty(providerInstanceName) ? "aad" : providerInstanceName;
                microProviderType = ProviderType.Aad;
                converted = true;
            }

            // Checked after AAD, so a name in both lists ends as SharePoint.
            if (Constants.SPO.ProviderTypeNames.Any(x => x.Equals(providerName, StringComparison.OrdinalIgnoreCase)))
            {
                microProviderName = providerInstanceName;
                microProviderType = ProviderType.Spo;
                converted = true;
            }

            return converted;
        }

        /// <summary>
        /// Tries the parse the synchronize service provider names for micro gateway services.
        /// </summary>
        /// <param name="microProviderName">Name of the micro provider.</param>
        /// <param name="microProviderType">Type of the micro provider.</param>
        /// <param name="providerName">Name of the provider.</param>
        /// <param name="providerInstanceName">Name of the provider instance.</param>
        /// <returns>bool flag if converted.</returns>
        internal static bool TryParse(string microProviderName, ProviderType microProviderType, out string providerName, out string providerInstanceName)
        {
            bool converted = true;
            providerName = string.Empty;
            providerInstanceName = string.Empty;

            switch (microProviderType)
            {
                case ProviderType.Aad:
                    providerName = "AAD";
                    // The reverse of the mapping above: the default name aad becomes an empty
                    // instance name, for example aad gives AAD with an empty instance.
                    providerInstanceName = microProviderName.Equals("aad", StringComparison.OrdinalIgnoreCase) ? "" : microProviderName;
                    break;

                case ProviderType.Spo:
                    providerName = "SP";
                    providerInstanceName = microProviderName;
                    break;

                default:
                    converted = false;
                    break;
            }

            return converted;
        }

        #endregion private methods

        #region IDisposable Support

        /// <summary>
        /// Only marks the instance disposed; nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
