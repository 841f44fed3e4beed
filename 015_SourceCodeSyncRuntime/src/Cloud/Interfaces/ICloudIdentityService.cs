/*
 * Public operations for managing and syncing identity providers. They mirror
 * IIdentityGatewayClient but take no environment id. StartSync corresponds to StartProviderSync,
 * and there is no counterpart to ConfigureProviderDatabase.
 */
using System;
using System.Collections.Generic;

using SourceCode.Powershell.GatewayMicro.Net.Badger;

namespace SourceCode.Sync.Runtime.Cloud.Interfaces
{
    public interface ICloudIdentityService
    {
        GetAadProviderConfigResponse GetAzureAdProviderConfig(string providerName);

        GetSpoProviderConfigResponse GetSharePointOnlineProviderConfig(string providerName);

        IList<ListProviderConfigurationResponse> ListProviderConfiguration();

        void ConfigureAzureAdProvider(string providerName, Guid tenantId);

        void ConfigureSharePointOnlineProvider(string providerName, string siteUrl, Guid tenantId, string resourceId);

        void ConfigureProviderSchedule(string providerName, TimeSpan period, bool enabled, ProviderType providerType);

        IList<GetSyncProgressResponse> GetSyncAudit(string providerName, ProviderType providerType);

        /// <summary>
        /// Returns a bool, with no error detail and no environment argument.
        /// </summary>
        bool CheckConnectivity();

        void StartSync(string providerName, ProviderType providerType, bool skipDeleted);
    }
}
