/*
 * Remote calls for configuring, listing, auditing and syncing identity providers. Every member
 * takes the environment id as its first argument. The remaining parameters match, in the same
 * order, the corresponding Start members of ICloudIdentityLogger. Provider types come from the
 * Badger library's ProviderType.
 */
using System;
using System.Collections.Generic;

using SourceCode.Powershell.GatewayMicro.Net.Badger;

namespace SourceCode.Sync.Runtime.Cloud.Interfaces
{
    internal interface IIdentityGatewayClient
    {
        /// <summary>
        /// Unlike IConfigurationGatewayClient, the check returns only a bool and is scoped to an
        /// environment.
        /// </summary>
        bool CheckConnectivity(Guid environmentId);

        void ConfigureAzureAdProvider(Guid environmentId, string providerName, Guid tenantId);

        void ConfigureProviderSchedule(Guid environmentId, string providerName, TimeSpan period, bool enabled, ProviderType providerType);

        void ConfigureSharePointOnlineProvider(Guid environmentId, string providerName, string siteUrl, Guid sharePointTenantId, string sharePointResourceId);

        /// <summary>
        /// Database credentials are passed as plain strings.
        /// </summary>
        void ConfigureProviderDatabase(Guid environmentId, string providerName, string serverName, string databaseName, string userName, string password, ProviderType providerType);

        IList<GetSyncProgressResponse> GetSyncAudit(Guid environmentId, string providerName, ProviderType providerType);

        void StartProviderSync(Guid environmentId, string providerName, ProviderType providerType, bool skipDeleted);

        IList<ListProviderConfigurationResponse> ListProviderConfiguration(Guid environmentId);

        GetAadProviderConfigResponse GetAzureAdProviderConfig(Guid environmentId, string providerName);

        GetSpoProviderConfigResponse GetSharePointOnlineProviderConfig(Guid environmentId, string providerName);
    }
}
